using SyleNia;
using System.Collections;
using System.IO;
using System;
using System.Globalization;
using System.ServiceProcess;
namespace SyleNia
{
	internal sealed class ManifestJarWriter : ZipArchive
	{
		private ContentTypeValidator.ContentInfo manifestInfo;
		private void InitializeSignature ()
		{
			byte[] signature = new byte[4];
			manifestInfo.Signature = signature;
			manifestInfo.Signature[0] = 254;
			manifestInfo.Signature[1] = 202;
			manifestInfo.Signature[2] = 0;
			manifestInfo.Signature[3] = 0;
		}
		public ManifestJarWriter(object source, object context) : base(source, context)
		{
			manifestInfo = new ContentTypeValidator.ContentInfo();
			manifestInfo.Name = "";
			InitializeSignature();
			Z("UTF-8");
			if (source is ArchiveSource)
			{
				ov = (ArchiveSource)source;
			}
		}
		private byte[] GetDefaultManifestBytes ()
		{
			return ByteArrayHelper.xE("Manifest-Version: 1.0\n\n");
		}
		public string GetManifest ()
		{
			return (string)manifestInfo.Name;
		}
		public void SetEntryName (string value)
		{
			if (o == 2)
			{
				Q((short)125, "Component is busy.");
			}
			manifestInfo.Name = KT(value);
		}
		protected internal override void AddNewEntry ()
		{
			Md5HmacKey.AppendToList<ArrayList, object>(Entries, new ZipEntry(), (short)137, (short)172);
		}
		public override void Begin ()
		{
			if (((ComponentBase)this).N())
			{
				Q((short)125, "Component is busy.");
			}
			int num = -1;
			int num2 = -1;
			int i = 0;
			while (i < Entries.g() && (num == -1 || num2 == -1))
			{
				string str = ((ZipEntry)Entries.D(i)).P();
				if (StringMatcher.E(EntryNameHelper.x<string>(str, 927, 928), "META-INF/", 689, 720))
				{
					num = i;
				}
				else if (StringMatcher.E(EntryNameHelper.x<string>(str, 687, 656), "/META-INF/", 322, 291))
				{
					num = i;
				}
				else if (StringMatcher.E(EntryNameHelper.x<string>(str, 223, 224), "META-INF/MANIFEST.MF", 388, 485) || StringMatcher.E(EntryNameHelper.x<string>(str, 293, 282), "/META-INF/MANIFEST.MF", 299, 330))
				{
					num2 = i;
				}
				i++;
			}
			if (num2 == -1)
			{
				Entries.m(0, new ZipEntry());
				((ZipEntry)Entries.D(0)).D("META-INF/MANIFEST.MF");
				((ZipEntry)Entries.D(0)).TT(manifestInfo.Name);
				((ZipEntry)Entries.D(0)).m((byte)32);
				((ZipEntry)Entries.D(0)).F("");
				num2 = 0;
			}
			if (num == -1)
			{
				Entries.m(0, new ZipEntry());
				((ZipEntry)Entries.D(0)).D("META-INF/");
				((ZipEntry)Entries.D(0)).TT("");
				((ZipEntry)Entries.D(0)).m((byte)16);
				((ZipEntry)Entries.D(0)).F("");
				num2++;
			}
			if (!StringMatcher.E(manifestInfo.Name, "", 110, 15))
			{
				((ZipEntry)Entries.D(num2)).TT(manifestInfo.Name);
			}
			manifestInfo.IsCritical = true;
			manifestInfo.IsPresent = ((ZipEntry)Entries.D(num2)).xx().Equals("");
			base.Begin();
		}
		public override void PrepareEntries ()
		{
			base.PrepareEntries();
			manifestInfo.Name = "";
			int num = 0;
			while (num < Entries.g())
			{
				string text = EntryNameHelper.x<string>(((ZipEntry)Entries.D(num)).P(), 640, 703);
				if (StringMatcher.E(text, "META-INF/MANIFEST.MF", 412, 509) || StringMatcher.E(text, "/META-INF/MANIFEST.MF", 8, 105))
				{
					manifestInfo.Name = ((ZipEntry)Entries.D(num)).xx();
					break;
				}
				num++;
			}
		}
		protected internal override void WriteEntry (int index, IEncryptionSink sink)
		{
			string text = EntryNameHelper.x<string>(((ZipEntry)Entries.D(index)).P(), 526, 561);
			if (manifestInfo.IsCritical)
			{
				if (StringMatcher.E(text, "META-INF/", 932, 965))
				{
					bool[] array = new bool[1];
					T(index, array);
					manifestInfo.IsCritical = false;
					ArchiveEntryInfo entry = new ArchiveEntryInfo("META-INF/");
					entry.UP(manifestInfo.Signature);
					entry.P((byte)8);
					entry.Hk();
					entry.Um((byte)16);
					sink.WriteEntry(entry);
					sink.CloseEntry();
					Ki(index);
					return;
				}
			}
			if (manifestInfo.IsPresent)
			{
				if (StringMatcher.E(text, "META-INF/MANIFEST.MF", 972, 941))
				{
					bool[] array = new bool[1];
					T(index, array);
					manifestInfo.IsPresent = false;
					ArchiveEntryInfo entry = new ArchiveEntryInfo("META-INF/MANIFEST.MF");
					entry.P((byte)8);
					entry.Hk();
					sink.WriteEntry(entry);
					byte[] array2 = GetDefaultManifestBytes();
					sink.WriteBytes(array2, 0, array2.Length);
					sink.CloseEntry();
					Ki(index);
					return;
				}
			}
			base.WriteEntry(index, sink);
		}
		protected internal override void ProcessEntry (int index)
		{
			string text = EntryNameHelper.x<string>(((ZipEntry)Entries.D(index)).P(), 347, 356);
			if ((StringMatcher.E(text, "META-INF/MANIFEST.MF", 628, 533) || StringMatcher.E(text, "/META-INF/MANIFEST.MF", 388, 485)) && !StringMatcher.E(manifestInfo.Name, "", 569, 600) && !op)
			{
				try
				{
					TryWriteFile(manifestInfo.Name, manifestInfo.Name, base.Writer.ym(index), base.Writer.Z(index).Hz(), index);
					return;
				}
				catch (IOException ex)
				{
					D(ex);
					return;
				}
			}
			base.ProcessEntry(index);
		}
		public override void Reset ()
		{
			base.Reset();
			SetEntryName("");
			Z("UTF-8");
		}
		static ManifestJarWriter()
		{
			AsnResolverElement.RegisterResolver();
		}
		internal static int ReadStream<T0> (T0 stream, byte[] buffer, int offset, int count, int key1, int key2) where T0 : Stream
		{
			int result = default(int);
			int counter = 0;
			int state = 11;
			char[] characters = CharTable.Characters;
			byte[] blockTable = CipherTransformWithBlocks.f;
			int[] statusTable = StatusCodes.LookupTable;
			while (true)
			{
				switch (state)
				{
				case 1:
				case 3:
				case 8:
					return result;
				case 2:
					state = ((((key1 ^ key2) - 4 ^ counter) == 0) ? 5 : (statusTable[19] - 10674));
					continue;
				case 4:
					{
						counter++;
						int low = 262;
						int high = 631;
						state = (3155 > high - low * 5) ? 8 : 9;
						continue;
					}
				case 5:
					result = stream.Read(buffer, offset, count);
					state = 4;
					continue;
				case 6:
				case 10:
					result = 7;
					state = 4;
					continue;
				case 7:
					state = 2;
					continue;
				case 9:
					state = characters[565] - 49797;
					continue;
				case 11:
					counter = 0;
					state = blockTable[232] / 5;
					continue;
				}
				state = characters[214] - 1477;
			}
		}
		internal static bool IsDaylightTime<T0> (T0 zone, DateTime time, int key1, short key2) where T0 : TimeZone
		{
			bool result = default(bool);
			int counter = 0;
			int state = 11;
			byte[] payload = ServiceDispatcher.Payload3;
			char[] byteTable = ByteTables.h;
			char[] characters = CharTable.Characters;
			while (true)
			{
				switch (state)
				{
				case 0:
					result = false;
					state = byteTable[173] - 3180;
					continue;
				case 1:
				case 2:
					{
						counter++;
						int low = 13;
						int high = 45;
						state = (225 > high - low * 5) ? (byteTable[278] - 48860) : (characters[550] - 48693);
						continue;
					}
				case 3:
				case 7:
					return result;
				case 4:
				case 8:
					state = 9;
					continue;
				case 5:
					result = zone.IsDaylightSavingTime(time);
					state = 1;
					continue;
				case 6:
				case 11:
					counter = 0;
					state = 9;
					continue;
				case 9:
					state = ((((key1 ^ key2) - 40 ^ counter) == 0) ? 5 : (payload[149] - payload[63]));
					continue;
				}
				state = 11;
			}
		}
		internal static DateTimeFormatInfo GetDateTimeFormat<T0> (T0 culture, short key1, char key2) where T0 : CultureInfo
		{
			object result = default(object);
			int counter = 0;
			int state = 9;
			byte[] payload = ServiceDispatcher.Payload3;
			char[] lookupChars = CharLookupC.PE;
			int[] lookupTable = ByteArrayValue.LookupTable;
			byte[] tokenBytes = ExtendedCertificate.TokenBytes;
			byte[] buffer = SafeSortedList.Buffer;
			while (true)
			{
				switch (state)
				{
				case 0:
					result = culture.DateTimeFormat;
					state = 5;
					continue;
				case 1:
				case 5:
				case 6:
					if (state != 6)
					{
						counter++;
					}
					if ((key1 * key1 + key1) % 2 != 0)
					{
						state = tokenBytes[292] - 21;
					}
					else
					{
						state = lookupChars[416] - 6461;
					}
					continue;
				case 2:
				case 11:
					return (DateTimeFormatInfo)result;
				case 3:
					state = ((((key1 ^ key2) - 80 ^ counter) == 0) ? (lookupTable[128] - 23079) : (lookupChars[402] - 39572));
					continue;
				case 4:
					state = 3;
					continue;
				case 7:
					state = buffer[166] - 170;
					continue;
				case 9:
					counter = 0;
					state = payload[308];
					continue;
				case 10:
					result = null;
					state = 5;
					continue;
				}
				state = 9;
			}
		}
		internal static void SetStartType<T0> (T0 installer, ServiceStartMode mode, short key1, char key2) where T0 : ServiceInstaller
		{
			int counter = 0;
			int state = 5;
			char[] lookup = CharLookup.Pw;
			while (true)
			{
				switch (state)
				{
				case 0:
					state = lookup[22] - 19900;
					continue;
				case 1:
					return;
				case 2:
				case 6:
					state = 4;
					continue;
				case 3:
				case 4:
				case 7:
				case 8:
					if (state >= 7)
					{
						installer.StartType = mode;
					}
					counter++;
					if ((key1 * key1 + key1) % 2 != 0)
					{
						state = lookup[201] - lookup[201];
					}
					else
					{
						state = 1;
					}
					continue;
				case 9:
					state = ((((key1 ^ key2) - 80 ^ counter) == 0) ? 7 : 6);
					continue;
				}
				counter = 0;
				state = 9;
			}
		}
	}
}
