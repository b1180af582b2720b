using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Security.Cryptography;
using MelmeTro;

namespace QuadeRix {
  internal sealed class LzwCodec {

    private static int[] hashKeys = new int[69019];
    private static int[] hashCodes = new int[69019];

    /// <summary>
    /// Writes the ".Z" header first: the two magic bytes, then a flag byte with block mode set and
    /// a 16-bit code limit. Decompress accepts these three bytes as a header.
    /// </summary>
    public static void Compress(StreamWrapper input, StreamWrapper output, IBaseWriter progress, long totalLength) {
      output.Write((int)(0x01F));
      output.Write((int)(0x09D));
      output.Write((int)(0x090));

      // The tables are static and shared by every call, so they must be cleared here. A value of
      // -1 marks an empty slot, and a real key is never negative.
      for (int index = 0; index < hashKeys.Length; index++) {
        hashKeys[index] = -1;
      }

      // Codes start 9 bits wide. Codes 0-255 stand for single bytes and 256 is left unused, so the
      // first new code is 257.
      int codeWidth = 9;
      int maxCode = 1 << codeWidth;
      int nextCode = 257;
      bool tableFull = false;
      long bytesRead = 0;
      long shifted = 0;
      long bitBuffer = 0;
      int bitCount = 0;

      int prefix = 0;
      int readValue;
      while ((readValue = input.ReadByte()) != -1) {
        short current = (short)(readValue & 255);
        bytesRead++;
        // The first byte only seeds the prefix; nothing is emitted until a second byte arrives.
        if (bytesRead <= 1) {
          prefix = current;
          continue;
        } else {
          if (!tableFull) {
            // The width grows once nextCode passes the current limit. At 16 bits the limit is
            // 65535 and the table stops taking new entries.
            if (nextCode > maxCode) {
              if (codeWidth >= 16) {
                tableFull = true;
              } else {
                codeWidth++;
                if (codeWidth < 16) {
                  maxCode = 1 << codeWidth;
                } else {
                  maxCode = (1 << codeWidth) - 1;
                }
              }
            }
          }

          // The prefix is below 65536 and the byte is below 256, so the index always falls inside
          // the 69019-slot table.
          int hashIndex = (current << 8) ^ prefix;
          // The key packs the byte and the prefix into one int, so each (prefix, byte) pair has
          // its own key.
          int key = (current << 16) | prefix;
          int entry = hashKeys[hashIndex];

          if (entry != -1 && entry != key) {
            // On a collision the search steps backwards by a stride tied to the slot and wraps at
            // zero. It stops at the matching key or at an empty slot. For slot 0 the stride is
            // 69018.
            int step = 69019 - hashIndex - 1;
            do {
              if ((hashIndex = hashIndex - step) < 0) {
                hashIndex += 69019;
              }
              if ((entry = hashKeys[hashIndex]) == key) {
                break;
              }
            } while (entry != -1);
          }

          // The pair is not in the table, so the prefix code is emitted. Codes are packed
          // least-significant bit first into a 64-bit buffer.
          if (entry == -1) {
            shifted = ((long)prefix << bitCount);
            bitBuffer = bitBuffer | shifted;
            bitCount += codeWidth;
            // Once more than 32 bits are pending, the low 32 go out as four bytes and the rest
            // stay buffered. At most 32 + 16 bits are ever held, which fits in a long.
            if (bitCount > 32) {
              byte[] chunk = ToBytes(bitBuffer);
              if (progress != null) {
                int percent = 0;
                if (totalLength != 0) {
                  percent = (int)((100 * bytesRead) / totalLength);
                }
                progress.ReportProgress(chunk, "", bytesRead, percent);
              }
              output.WriteBlock(chunk, 0, chunk.Length);
              bitBuffer = bitBuffer >> 32;
              bitCount -= 32;
            }

            // After the table is full, codes are still emitted but no new entries are added.
            if (!tableFull) {
              hashKeys[hashIndex] = key;
              hashCodes[hashIndex] = nextCode++;
            }
            prefix = current;
          } else {
            // The pair is known, so the match is extended by continuing with its code as the
            // prefix.
            prefix = hashCodes[hashIndex];
          }
        }
      }

      // Empty input writes only the header. Otherwise the last pending prefix is emitted here.
      if (bytesRead > 0) {
        shifted = ((long)prefix << bitCount);
        bitBuffer = bitBuffer | shifted;
        bitCount += codeWidth;
        if (bitCount > 32) {
          byte[] chunk = ToBytes(bitBuffer);
          if (progress != null) {
            int percent = 0;
            if (totalLength != 0) {
              percent = (int)((100 * bytesRead) / totalLength);
            }
            progress.ReportProgress(chunk, "", bytesRead, percent);
          }
          output.WriteBlock(chunk, 0, chunk.Length);
          bitBuffer = bitBuffer >> 32;
          bitCount -= 32;
        }

        // Flushes the remaining bits one byte at a time, up to four bytes. The last byte is padded
        // with zero bits.
        for (int index = 0; bitCount > 0 && index < 4; index++) {
          byte value = (byte)(bitBuffer & 255);
          if (progress != null) {
            int percent = 0;
            if (totalLength != 0) {
              percent = (int)((100 * bytesRead) / totalLength);
            }
            progress.ReportProgress(new byte[] { value }, "", bytesRead, percent);
          }

          output.Write(value);
          bitBuffer = bitBuffer >> 8;
          bitCount -= 8;
        }
      }
    }

    /// <summary>
    /// Returns the low 32 bits of the value as four bytes, least significant first.
    /// </summary>
    private static byte[] ToBytes(long value) {

      byte[] result = new byte[4];
      for (int index = 0; index < 4; index++) {
        byte current = (byte)(value & 255);
        result[index] = current;
        value = value >> 8;
      }

      return result;
    }

    public static void Decompress(StreamWrapper input, StreamWrapper output, IBaseWriter progress, long totalLength) {
      // Counts the bytes consumed so far, including the byte about to be read. This count drives
      // the progress percentage.
      long position = 1;
      int value;

      value = input.ReadByte();
      if (value < 0) {
        throw new ConnectionException(102, "Unable to read magic number");
      }

      position += 1;
      // The magic number is read big-endian: first byte high, second byte low.
      int magic = (value & 255) << 8;
      value = input.ReadByte();
      if (value < 0) {
        throw new ConnectionException(102, "Unable to read magic number");
      }
      magic += (value & 255);

      if (magic != 0x1F9D) {
        throw new ConnectionException(102, "Invalid input magic number.");
      }

      position += 1;
      int header = input.ReadByte();
      if (header < 0) {
        throw new ConnectionException(102, "Unable to read header");
      }

      // Bit 7 of the header enables clear codes. The low five bits give the largest code width.
      bool blockMode = (header & 128) > 0;
      int maxBits = header & 31;
      if (maxBits > 16) {
        throw new ConnectionException(102, "Data compressed with " + maxBits + " but can only handle 16.");
      }

      if ((header & 32) > 0) {
        throw new ConnectionException(102, "Header extension bit set");
      }

      if ((header & 64) > 0) {
        throw new ConnectionException(102, "Header bit 6 set");
      }

      int codeWidth = 9;
      int maxCode = 511;
      bool moreInput = true;
      byte[] previous = null;
      // The dictionary holds one slot per possible code at the largest width.
      byte[][] dictionary = new byte[1 << maxBits][];
      int nextCode = (blockMode ? 257 : 256);

      BitBuffer2 bits = new BitBuffer2();
      while (moreInput || bits.AvailableBits() >= codeWidth) {
        // When the width grows, the reader skips to the next boundary of eight codes of the old
        // width. It then drops the bytes already consumed before reading wider codes.
        if (nextCode > maxCode && codeWidth < maxBits) {
          bits.AlignToWidth(codeWidth);
          bits.Compact();
          codeWidth++;
          maxCode = (1 + maxCode) * 2 - 1;
        }

        if (moreInput && bits.CanReadCode(codeWidth)) {
          int read = bits.FillFrom(input);
          position += (read > 0) ? read : 0;
          moreInput = read > 0;
        }

        if (!moreInput && (bits.AvailableBits() < codeWidth)) {
          break;
        }

        int code = bits.ReadBits(codeWidth);
        // Code 256 in block mode clears the dictionary. It also aligns like a width change, and
        // the next code starts over with no previous entry.
        if (blockMode && (code == 256)) {
          bits.AlignToWidth(codeWidth);
          bits.Compact();
          dictionary = new byte[1 << maxBits][];
          nextCode = 257;
          codeWidth = 9;
          maxCode = 511;
          previous = null;
          continue;
        }

        byte[] entry = null;
        if (code > 255 && dictionary[code] != null && dictionary[code].Length > 0) {
          entry = dictionary[code];
        } else {
          // A code that is not yet defined can only be the one about to be added. That entry is
          // the previous string plus its own first byte.
          if (previous != null && code > 255 && (dictionary[code] == null || dictionary[code].Length == 0)) {
            entry = Append(previous, previous[0]);
          } else {
            entry = new byte[1] { (byte)code };
          }
        }

        if (progress != null) {
          int percent = 0;
          if (totalLength != 0) {
            percent = (int)((100 * position) / totalLength);
          }
          progress.ReportProgress(entry, "", position, percent);
        }
        if (output != null) {
          output.Write(entry);
        }

        // Adds previous plus the first byte of the current entry. Once the dictionary is full,
        // existing codes are still decoded but nothing new is added.
        if (previous != null && nextCode < dictionary.Length) {
          dictionary[nextCode++] = Append(previous, entry[0]);
        }
        previous = entry;
      }
    }

    private static byte[] Append(byte[] source, byte value) {
      byte[] result = new byte[source.Length + 1];
      for (int index = 0; index < source.Length; index++) {
        result[index] = source[index];
      }
      result[source.Length] = value;
      return result;
    }
  }

  internal sealed class BitBuffer2 {
      internal sealed class Slot {
          internal string Label;
          internal TextBuilder Source;
      }
    internal byte[] Bytes = new byte[65536];
    internal int BitPosition = 0;
    internal int ByteCount = 0;

    public BitBuffer2() {
    }

    /// <summary>
    /// Moves the unread bytes to the front of the buffer and keeps only the bit offset within the
    /// first byte.
    /// </summary>
    public void Compact() {
      int consumed = BitPosition / 8;
      ByteCount -= consumed;
      UtilityHelpers.CopyArray(Bytes, consumed, Bytes, 0, ByteCount);
      BitPosition %= 8;
    }

    public bool CanReadCode(int width) {
      int limit = (ByteCount - (ByteCount % width)) << 3;
      bool result = BitPosition >= limit;
      return result;
    }

    public int FillFrom(StreamWrapper source) {
      Compact();
      // Leaves one byte spare at the end of the buffer.
      int read = source.ReadBlock(Bytes, ByteCount, Bytes.Length - ByteCount - 1);

      if (read <= 0) {
        return read;
      }

      ByteCount += read;
      return read;
    }

    public int AvailableBits() {
      int remaining = ByteCount - (BitPosition / 8);
      int available = (remaining * 8) - (BitPosition % 8);
      return available;
    }

    public int ReadBits(int width) {
      int start = BitPosition / 8;
      // Reads three bytes so that a 16-bit code at any bit offset (up to 23 bits) is covered. The
      // result is masked to the requested width.
      int value = (((Bytes[start] & 255) | ((Bytes[start + 1] & 255) << 8) | ((Bytes[start + 2] & 255) << 16))) >> (BitPosition % 8) & ~(-1 << width);
      BitPosition += width;
      return value;
    }

    /// <summary>
    /// Rounds the position up to a multiple of width*8 bits. With width 9, position 10 becomes 72.
    /// A position already on a boundary, such as 0, is left as it is.
    /// </summary>
    public void AlignToWidth(int width) {
      int blockBits = width * 8;
      BitPosition = BitPosition - 1 + blockBits - ((BitPosition - 1 + blockBits) % blockBits);
    }
  }

  internal sealed class ManifestWriter : ZipArchiver {

    private byte[] jarExtraField;
    private bool manifestPending;
    private CDataMySqlProvider.ProviderInfo manifest;
    private void CreateJarExtraField() {
      // This extra field is attached only to the META-INF/ directory entry written in UpdateEntry.
      jarExtraField = new byte[4] { 0xFE, 0xCA, 0x00, 0x00 };
    }

    public ManifestWriter(object owner, object context) : base(owner, context) {
      manifest = new CDataMySqlProvider.ProviderInfo();
      manifest.Value = "";
      CreateJarExtraField();
      SetEncoding("UTF-8");
      if (owner is IListSink) {
        Listener = ((IListSink)owner);
      }
    }

    private byte[] BuildDefaultManifest() {
      string text = "Manifest-Version: 1.0\n\n";
      byte[] data = EncodingHelper.EncodeDefault(text);
      return data;
    }

    public string GetSigningCertificate() {
      string value = manifest.Value;
      return value;
    }

    public void ParseIntValue2(string value) {
      if (OperationState == 2) {
        ThrowError(125, "Component is busy.");
      }

      // Rejected while OperationState is 2, the same busy state checked in Prepare.
      this.manifest.Value = NormalizeEntryPath(value);
    }

    protected internal override void AddItem() {
      SessionHandler.CollectState<ArrayList, object>(items, new TarHeader(), 599, 562);
    }

    public override void Prepare() {
      if (((ArchiveOperation)this).IsDeliveryMode()) {
        ThrowError(125, "Component is busy.");
      }

      int directoryIndex = -1;
      int manifestIndex = -1;
      // The search stops as soon as both the directory entry and the manifest entry are found.
      for (int index = 0; index < items.F() && (directoryIndex == -1 || manifestIndex == -1); index++) {
        string entryName = ((TarHeader)items.b(index)).GetFileName();
        if (TextHelper2.Matches(EnumParser.TrimText(entryName, 835, 842), "META-INF/", 93, 106)) {
          directoryIndex = index;
        } else if (TextHelper2.Matches(EnumParser.TrimText(entryName, 967, 974), "/META-INF/", 657, 678)) {
          directoryIndex = index;
        } else if (TextHelper2.Matches(EnumParser.TrimText(entryName, 282, 275), "META-INF/MANIFEST.MF", 100, 83) || TextHelper2.Matches(EnumParser.TrimText(entryName, 562, 571), "/META-INF/MANIFEST.MF", 468, 483)) {
          manifestIndex = index;
        }
      }

      // The manifest is inserted at index 0 first. If the directory entry is added later, it goes
      // in front of the manifest, so the directory always comes first.
      if (manifestIndex == -1) {
        items.BN(0, new TarHeader());
        ((TarHeader)items.b(0)).SetFileName("META-INF/MANIFEST.MF");
        ((TarHeader)items.b(0)).SetPath(manifest.Value);
        ((TarHeader)items.b(0)).SetFlags(0x020);
        ((TarHeader)items.b(0)).SetUserName("");
        manifestIndex = 0;
      }

      if (directoryIndex == -1) {
        items.BN(0, new TarHeader());
        ((TarHeader)items.b(0)).SetFileName("META-INF/");
        ((TarHeader)items.b(0)).SetPath("");
        ((TarHeader)items.b(0)).SetFlags(0x010);
        ((TarHeader)items.b(0)).SetUserName("");
        // Inserting the directory at 0 moves the manifest down by one.
        manifestIndex++;
      }

      // A caller-supplied manifest value replaces whatever the manifest entry held.
      if (!TextHelper2.Matches(manifest.Value, "", 430, 409)) {
        ((TarHeader)items.b(manifestIndex)).SetPath(manifest.Value);
      }

      Dirty = true;

      // An empty manifest entry means UpdateEntry must write the default manifest.
      manifestPending = ((TarHeader)items.b(manifestIndex)).GetPath().Equals("");

      base.Prepare();
    }

    public override void Reset2() {
      base.Reset2();

      // Reloads the manifest value from the archive's manifest entry, if there is one. Otherwise
      // it stays empty.
      manifest.Value = "";
      for (int index = 0; index < items.F(); index++) {
        string entryName = EnumParser.TrimText(((TarHeader)items.b(index)).GetFileName(), 849, 856);
        if (TextHelper2.Matches(entryName, "META-INF/MANIFEST.MF", 618, 605) || TextHelper2.Matches(entryName, "/META-INF/MANIFEST.MF", 133, 178)) {
          manifest.Value = ((TarHeader)items.b(index)).GetPath();
          break;
        }
      }
    }

    protected internal override void UpdateEntry(int index, IAuthCredentialSink sink) {
      string entryName = EnumParser.TrimText(((TarHeader)items.b(index)).GetFileName(), 337, 344);
      // Dirty is set by Prepare and cleared here. This means only the first META-INF/ entry is
      // replaced by the generated directory entry.
      if (Dirty) {
        if (TextHelper2.Matches(entryName, "META-INF/", 311, 256)) {
          QueryFlag(index, new bool[] { false });
          Dirty = false;
          ArchiveEntry entry = new ArchiveEntry("META-INF/");
          entry.SetExtraData(jarExtraField);
          entry.SetVersion(8);
          entry.SetCurrentTime();
          entry.SetFlags(16);
          sink.PutEntry(entry);
          sink.CloseEntry();
          NotifyStatus(index);
          return;
        }
      }

      // Writes the default "Manifest-Version: 1.0" text only once, in place of the empty manifest
      // entry.
      if (manifestPending) {
        if (TextHelper2.Matches(entryName, "META-INF/MANIFEST.MF", 989, 1002)) {
          QueryFlag(index, new bool[] { false });
          manifestPending = false;
          ArchiveEntry entry = new ArchiveEntry("META-INF/MANIFEST.MF");
          entry.SetVersion(8);
          entry.SetCurrentTime();
          sink.PutEntry(entry);
          byte[] data = BuildDefaultManifest();
          sink.WriteBlock(data, 0, data.Length);
          sink.CloseEntry();
          NotifyStatus(index);
          return;
        }
      }

      base.UpdateEntry(index, sink);
    }

    protected internal override void ProcessItem(int index) {
      string entryName = EnumParser.TrimText(((TarHeader)items.b(index)).GetFileName(), 800, 809);
      // When a manifest value is set and nothing has failed, the manifest entry is extracted using
      // that value as the path.
      if ((TextHelper2.Matches(entryName, "META-INF/MANIFEST.MF", 151, 160) || TextHelper2.Matches(entryName, "/META-INF/MANIFEST.MF", 51, 4)) && (!TextHelper2.Matches(manifest.Value, "", 316, 267) && (!HasFailed))) {
        try {
          ExtractFile(manifest.Value, manifest.Value, Reader.OpenEntryStream(index), Reader.GetEntry(index).GetLastWriteTime(), index);
        } catch (System.IO.IOException exception) {
          ThrowWrappedError(exception);
        }
      } else {
        base.ProcessItem(index);
      }
    }

    public override void Reset() {
      base.Reset();
      // Clears the manifest value through the same busy check used by callers.
      ParseIntValue2("");
      SetEncoding("UTF-8");
    }

    public void WriteBytes(byte[] data) {
      SetInMemoryArchive(data);
    }
  }
}
