/*
 * Builds and reads an HTTP/2 SETTINGS frame (type code 4) as a list of pairs, each a 16-bit
 * identifier and a 32-bit value, for settings 1 to 6. Each setting is held as an int where -1
 * means unset. The constructor sets all six to -1, ToBytes emits only the ones not equal to -1,
 * and Parse fills whichever arrive. Storage is spread across the settings object, this class's own
 * fields and the inherited Offset and Count, and the getters map these back to the standard
 * setting names.
 */
using gJ.ME;
using System;

namespace HttpOpsl
{
  internal sealed class SettingsFrame : Http2Frame
  {
    private int maxConcurrentStreams = -1;
    private int maxHeaderListSize = -1;
    private Settings settings = new Settings();

    public SettingsFrame()
    {
      this.settings.N = -1;
      this.Offset = -1;
      this.maxConcurrentStreams = -1;
      base.Count = -1;
      this.settings.X = -1;
      this.maxHeaderListSize = -1;
    }

    public int GetHeaderTableSize()
    {
      return this.settings.N;
    }

    public int GetEnablePush()
    {
      return this.Offset;
    }

    public int GetMaxConcurrentStreams()
    {
      return this.maxConcurrentStreams;
    }

    public int GetInitialWindowSize()
    {
      return base.Count;
    }

    public int GetMaxFrameSize()
    {
      return this.settings.X;
    }

    public int GetMaxHeaderListSize()
    {
      return this.maxHeaderListSize;
    }

    public void SetMaxConcurrentStreams(int value)
    {
      this.maxConcurrentStreams = value;
    }

    public void SetInitialWindowSize(int value)
    {
      base.Count = value;
    }

    /// <summary>
    /// Returns the ACK flag (bit 0x1), which SetAck sets. An ACK frame with every setting still at
    /// -1 serializes to an empty payload.
    /// </summary>
    public new bool GetFrameType()
    {
      return ((int) base.GetFrameType() & 1) == 1;
    }

    public void SetAck()
    {
      this.SetFrameType(base.GetFrameType() | 1);
    }

    public override byte[] ToBytes()
    {
      PacketBuffer buffer = new PacketBuffer();
      // Each setting that is present adds 6 bytes. Example: calling only
      // SetInitialWindowSize(65535) gives a 6-byte payload, identifier 4 followed by the value.
      if (this.settings.N != -1)
      {
        buffer.WriteInt16(1);
        buffer.WriteInt32(this.settings.N);
      }
      if (this.Offset != -1)
      {
        buffer.WriteInt16(2);
        buffer.WriteInt32(this.Offset);
      }
      if (this.maxConcurrentStreams != -1)
      {
        buffer.WriteInt16(3);
        buffer.WriteInt32(this.maxConcurrentStreams);
      }
      if (base.Count != -1)
      {
        buffer.WriteInt16(4);
        buffer.WriteInt32(base.Count);
      }
      if (this.settings.X != -1)
      {
        buffer.WriteInt16(5);
        buffer.WriteInt32(this.settings.X);
      }
      if (this.maxHeaderListSize != -1)
      {
        buffer.WriteInt16(6);
        buffer.WriteInt32(this.maxHeaderListSize);
      }
      this.SetFlags(4);
      this.SetPayload(buffer.ToArray());
      return base.ToBytes();
    }

    public override void Parse(byte[] data)
    {
      base.Parse(data);
      PacketBuffer buffer = new PacketBuffer(this.GetPayload());
      while (buffer.GetRemaining() > 0)
      {
        // A repeated identifier overwrites the earlier value. Unknown identifiers still have their
        // 32-bit value read and discarded, which keeps the loop aligned on 6-byte entries.
        switch (buffer.ReadInt16())
        {
          case 1:
            this.settings.N = (int) buffer.ReadInt32();
            continue;
          case 2:
            this.Offset = (int) buffer.ReadInt32();
            continue;
          case 3:
            this.maxConcurrentStreams = (int) buffer.ReadInt32();
            continue;
          case 4:
            base.Count = (int) buffer.ReadInt32();
            continue;
          case 5:
            this.settings.X = (int) buffer.ReadInt32();
            continue;
          case 6:
            this.maxHeaderListSize = (int) buffer.ReadInt32();
            continue;
          default:
            buffer.ReadInt32();
            continue;
        }
      }
    }
  }
}
