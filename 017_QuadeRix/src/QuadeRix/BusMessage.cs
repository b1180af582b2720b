/*
 * Holds one message record: label, kind, size, offset and flags integers, an extra text, a text
 * kept in a holder object, and a ByteBuffer filled from a string or a byte array. Every
 * constructor first resets the strings to empty and creates a fresh buffer and holder, then
 * applies its arguments. Offset and flags are -1 unless given, kind and size 0 unless given.
 * Plain-field setters always return 0; buffer-backed setters return whatever the buffer call
 * returns.
 */
using System;
using System.Windows.Forms;
using MelmeTro;
using System.Web;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Reflection.Emit;
using System.Security.Cryptography;
using System.Security.Authentication;

namespace QuadeRix
{
	internal sealed class BusMessage : EdiNodeBase
	{
		public const int Code432 = 432;
		public const int CodeMinusOne = -1;
		public const int Code0 = 0;
		internal int Kind2;
		internal int Offset3;
		internal int Size3;
		public string Label2;
		private string extraText;
		public ByteBuffer Buffer2;
		public const int Code1 = 1;
		public const int Code2 = 2;
		public const int Code3 = 3;
		public const int Code4 = 4;
		public const int Code5 = 5;
		public const int Code6 = 6;
		public const int Code7 = 7;
		public const int Code8 = 8;
		public const int Code9 = 9;
		public const int Code10 = 10;
		public const int Code14 = 14;
		public const int Code17 = 17;
		internal int Flags;
		public const int Code23 = 23;
		public const int Code24 = 24;
		public const int Code28 = 28;
		public const int Code29 = 29;
		public const int Code30 = 30;
		public const int CodeZeroAlt = 0;
		private CDataMySqlProvider.ProviderInfo textHolder;
		/// <summary>
		/// Unlike the other constructors, nothing is written into the buffer from text; it gets a
		/// y() call instead.
		/// </summary>
		public BusMessage(){textHolder = new CDataMySqlProvider.ProviderInfo();
Label2 = "";
textHolder.Value = "";
extraText = "";
Buffer2 = new ByteBuffer();
Label2 = "";
extraText = "";
Buffer2.y();
this.Kind2 = 0;
Size3 = 0;
this.Offset3 = -1;
Flags = -1;}
		/// <summary>
		/// Offset3 stays -1 and Size3 0 here, so a caller must use SetOffset or SetSize later if
		/// those matter.
		/// </summary>
		public BusMessage(string label, string text, int kind){textHolder = new CDataMySqlProvider.ProviderInfo();
Label2 = "";
textHolder.Value = "";
extraText = "";
Buffer2 = new ByteBuffer();
Label2 = label;
extraText = "";
Buffer2.c(text);
this.Kind2 = kind;
Size3 = 0;
this.Offset3 = -1;
Flags = -1;}
		public BusMessage(string label, string text, int kind, int size){textHolder = new CDataMySqlProvider.ProviderInfo();
Label2 = "";
textHolder.Value = "";
extraText = "";
Buffer2 = new ByteBuffer();
Label2 = label;
extraText = "";
Buffer2.c(text);
this.Kind2 = kind;
Size3 = size;
this.Offset3 = -1;
Flags = -1;}
		/// <summary>
		/// SetStoredText runs last so the argument replaces the empty value placed in the holder a
		/// few lines earlier.
		/// </summary>
		public BusMessage(string label, string text, string storedText, int kind, int size, int offset, string extra){textHolder = new CDataMySqlProvider.ProviderInfo();
Label2 = "";
textHolder.Value = "";
extraText = "";
Buffer2 = new ByteBuffer();
Label2 = label;
extraText = extra;
Buffer2.c(text);
this.Kind2 = kind;
Size3 = size;
this.Offset3 = offset;
Flags = -1;
SetStoredText(storedText);}
		/// <summary>
		/// extraText keeps the empty string from the reset, since no extra argument exists for
		/// byte-array input.
		/// </summary>
		public BusMessage(string label, byte[] data, int offset, int kind){textHolder = new CDataMySqlProvider.ProviderInfo();
Label2 = "";
textHolder.Value = "";
extraText = "";
Buffer2 = new ByteBuffer();
Label2 = label;
Buffer2.j(data);
this.Kind2 = kind;
Size3 = 0;
this.Offset3 = offset;
Flags = -1;}
		public BusMessage(string label, byte[] data, int offset, string storedText, int kind, int size){textHolder = new CDataMySqlProvider.ProviderInfo();
Label2 = "";
textHolder.Value = "";
extraText = "";
Buffer2 = new ByteBuffer();
Label2 = label;
Buffer2.j(data);
this.Kind2 = kind;
Size3 = size;
this.Offset3 = offset;
Flags = -1;
SetStoredText(storedText);}
		/// <summary>
		/// Passes length with the data to n, the same call AppendBytes uses, unlike the other
		/// byte-array constructors, which use j.
		/// </summary>
		public BusMessage(string label, byte[] data, int length, string storedText, int kind, int size, int offset){textHolder = new CDataMySqlProvider.ProviderInfo();
Label2 = "";
textHolder.Value = "";
extraText = "";
Buffer2 = new ByteBuffer();
Label2 = label;
Buffer2.n(data, length);
this.Kind2 = kind;
Size3 = size;
this.Offset3 = offset;
Flags = -1;
SetStoredText(storedText);}
		/// <summary>
		/// Because of the as cast, a buffer result that is not a byte array comes back as null
		/// rather than throwing.
		/// </summary>
		public byte[] GetBytes(){return Buffer2.o() as byte[];}
		public string GetLabel(){return Label2;}
		public int GetKind(){return Kind2;}
		public int GetSize(){return Size3;}
		public int GetOffset(){return Offset3;}
		public string GetOsMajorVersion(){return Buffer2.F() as string;}
		internal int ReadCount(){return Buffer2.r();}
		public int GetFrameworkLabel(){return Flags;}
		/// <summary>
		/// A direct cast, so a non-string Value throws InvalidCastException, while null passes
		/// through.
		/// </summary>
		public string GetDotNetLabelText(){return (string)textHolder.Value;}
		public string GetExtraText(){return extraText;}
		public void SetExtraText(string text){extraText = text;}
		public int SetLabel(string label){Label2 = label;
int result=0;return result;}
		public int SetName(string text){int result=Buffer2.c(text);return result;}
		public int AppendBytes(byte[] data, int length){int result=Buffer2.n(data, length);return result;}
		public int SetSize(int size){Size3 = size;
int result=0;return result;}
		public int SetOffset(int offset){Offset3 = offset;
int result=0;return result;}
		public int SetFlags(int flags){Flags = flags;
int result=0;return result;}
		public int SetBytes(byte[] data){int result=Buffer2.j(data);return result;}
		/// <summary>
		/// Takes length bytes starting at offset via SliceBytes, then hands the slice to the same j
		/// call SetBytes uses, e.g. offset 2 and length 3 give data[2..4].
		/// </summary>
		public int SetBytesRange(byte[] data, int offset, int length){int result=Buffer2.j(EncodingHelper.SliceBytes(data, offset, length));return result;}
		public int SetKind(int kind){Kind2 = kind;
int result=0;return result;}
		public int SetStoredText(string text){textHolder.Value = text;
int result=0;return result;}
		/// <summary>
		/// MemberwiseClone copies only references, so the clone shares Buffer2 and textHolder with
		/// the original; changing one's buffer or stored text shows in both.
		/// </summary>
		public object Clone2(){return (MemberwiseClone());}
	}
}
