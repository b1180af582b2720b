/*
 * Provides sequential readers and thin Stream wrappers. ItemEnumerator walks an ArrayList by
 * index. StringTokenizer overrides its HasNext and Next to split a string on a set of delimiter
 * characters, and can optionally return each delimiter as its own token. StreamWrapper and
 * StreamAdapter2 forward every Stream member to an inner stream through static helpers and close
 * that stream after their own Close. The remaining static members each forward one call to a
 * framework or library API, and their key parameters are unused except in HasFileExtension.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using nsoftware.BribeNexSSL;
using nsoftware.Sys.Internal.Public;

namespace XmlOpsu
{
	internal sealed class EndOfSequenceException : System.Exception
	{
		internal EndOfSequenceException() : base("No more elements.")
		{
		}
	}

	internal class ItemEnumerator
	{
		/// <summary>
		/// Position of the next item to return; Next reads at this index and then increments it.
		/// </summary>
		private int index;
		private ArrayList items;

		internal ItemEnumerator()
		{
			this.index = 0;
			items = null;
		}

		public virtual bool HasNext()
		{
			bool result;
			// A null list counts as exhausted, so HasNext stays false until items is set.
			bool exhausted = (items == null) || !(this.index < CryptoProvider.GetListCount(items, 45, 78));
			if (!exhausted)
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		public virtual object Next()
		{
			bool available = items != null && !(this.index > CryptoProvider.GetListCount(items, 794, 889));
			if (!available)
			{
				throw new EndOfSequenceException();
			}
			ArrayList list = items;
			int current;
			// Post-increment: the item at the old index is fetched while index moves on by one.
			this.index = (current = this.index) + 1;
			object item = BribeNexSSLException.w(list, current, 164, 169);
			return item;
		}

		internal static void BindSocket(Socket socket, EndPoint endPoint, int key1, int key2)
		{
			socket.Bind(endPoint);
		}

		internal static IntPtr OpenPfxStore(byte[] data, string password, int key1, int key2)
		{
			return CertLib.OpenPFXStore(data, password);
		}

		internal static bool MoveNextCertificate(X509Certificate2Enumerator enumerator, int key1, int key2)
		{
			return enumerator.MoveNext();
		}
	}

	internal sealed class StringTokenizer : ItemEnumerator
	{
		/// <summary>
		/// currentPosition is where the next scan starts; newPosition caches the result of
		/// HasMoreTokens, with -1 meaning nothing is cached; maxPosition is the text length.
		/// </summary>
		private int currentPosition;
		private int newPosition;
		private int maxPosition;
		private string text;
		private string delimiters;
		private bool returnDelimiters;
		private bool delimitersChanged;
		/// <summary>
		/// Highest character in delimiters. Any character above it cannot be a delimiter, so the
		/// checks skip the delimiter search; with the default " \t\n\r\f" it is the space, and
		/// every letter or digit is ruled out at once.
		/// </summary>
		private char maxDelimiter;

		private void SetMaxDelimiter()
		{
			bool hasDelimiters = this.delimiters != null;
			if (!hasDelimiters)
			{
				this.maxDelimiter = '\0';
			}
			else
			{
				char max = '\0';
				int i = 0;
				while (i < CryptoProvider.GetStringLength(this.delimiters, 164, 199))
				{
					char c = NoMoreElementsException.GetCharAt(this.delimiters, i, 794, 802);
					if (max < c)
					{
						max = c;
					}
					i++;
				}
				this.maxDelimiter = max;
			}
		}

		internal StringTokenizer(string text, string delimiters, bool returnDelimiters)
		{
			this.currentPosition = 0;
			this.newPosition = -1;
			this.delimitersChanged = false;
			bool hasText = text != null;
			if (!hasText)
			{
				// Null text becomes empty, so maxPosition is 0 and HasMoreTokens returns false.
				text = "";
			}
			this.text = text;
			this.maxPosition = CryptoProvider.GetStringLength(text, 45, 78);
			this.delimiters = delimiters;
			this.returnDelimiters = returnDelimiters;
			this.SetMaxDelimiter();
		}

		internal StringTokenizer(string text, string delimiters) : this(text, delimiters, false)
		{
		}

		/// <summary>
		/// The default delimiters are space, tab, newline, carriage return and form feed.
		/// </summary>
		internal StringTokenizer(string text) : this(text, " \t\n\r\f", false)
		{
		}

		private int SkipDelimiters(int start)
		{
			bool hasDelimiters = this.delimiters != null;
			if (!hasDelimiters)
			{
				// Null delimiters are rejected here, on the first scan, rather than in the
				// constructor.
				throw new System.NullReferenceException();
			}
			int position = start;
			// When delimiters are returned as tokens nothing is skipped, because each delimiter
			// must come back from NextToken.
			while (!this.returnDelimiters && position < this.maxPosition)
			{
				char c = NoMoreElementsException.GetCharAt(this.text, position, 726, 750);
				bool isDelimiter = c <= this.maxDelimiter && !(JsonDomBuilder.IndexOfChar(this.delimiters, c, 561, 531) < 0);
				if (!isDelimiter)
				{
					break;
				}
				position++;
			}
			return position;
		}

		private int ScanToken(int start)
		{
			int position = start;
			while (position < this.maxPosition)
			{
				char c = NoMoreElementsException.GetCharAt(this.text, position, 592, 616);
				bool isTokenChar = c > this.maxDelimiter || JsonDomBuilder.IndexOfChar(this.delimiters, c, 71, 101) < 0;
				if (!isTokenChar)
				{
					break;
				}
				position++;
			}
			// With returnDelimiters, a scan that stopped where it started is sitting on a
			// delimiter, and that one character becomes the token; without this step the token
			// would be empty and the position would never advance. For "a,,b" with "," the tokens
			// span positions 0 to 1, 1 to 2, 2 to 3 and 3 to 4.
			bool delimiterToken = this.returnDelimiters && start == position;
			if (delimiterToken)
			{
				char c2 = NoMoreElementsException.GetCharAt(this.text, position, 871, 863);
				bool isTokenChar = c2 > this.maxDelimiter || JsonDomBuilder.IndexOfChar(this.delimiters, c2, 202, 232) < 0;
				if (!isTokenChar)
				{
					position++;
				}
			}
			return position;
		}

		internal bool HasMoreTokens()
		{
			// The position after skipping is cached so NextToken does not have to scan the same
			// delimiters again.
			this.newPosition = this.SkipDelimiters(this.currentPosition);
			bool hasMore = this.newPosition < this.maxPosition;
			return hasMore;
		}

		internal string NextToken()
		{
			// The cached position is used only if HasMoreTokens set it and delimitersChanged is
			// false. It is reset to -1 afterwards, so a later NextToken called without
			// HasMoreTokens scans again.
			this.currentPosition = ((this.newPosition >= 0 && !this.delimitersChanged) ? this.newPosition : this.SkipDelimiters(this.currentPosition));
			this.delimitersChanged = false;
			this.newPosition = -1;
			bool atEnd = this.currentPosition >= this.maxPosition;
			if (!atEnd)
			{
				int start = this.currentPosition;
				this.currentPosition = this.ScanToken(this.currentPosition);
				string token = SubstringRange.h(this.text, start, this.currentPosition - start, 70, 18);
				return token;
			}
			// Reached when only delimiters remain; callers are expected to check HasMoreTokens
			// first.
			throw new System.Exception();
		}

		public override bool HasNext()
		{
			bool hasMore = this.HasMoreTokens();
			return hasMore;
		}

		public override object Next()
		{
			object token = this.NextToken();
			return token;
		}

		internal static int GetMinorVersion(Version version, int key1, int key2)
		{
			return version.Minor;
		}

		internal static IPHostEntry ResolveHost(string host, int key1, int key2)
		{
			return Dns.GetHostEntry(host);
		}
	}

	internal sealed class StreamWrapper : System.IO.Stream
	{
		/// <summary>
		/// Every member below forwards to this stream, and the wrapper keeps no state of its own.
		/// </summary>
		private System.IO.Stream inner;

		public override bool CanRead
		{
			get
			{
				bool result = PasswordKeyDerivation.CanReadStream(this.inner, 726, 723);
				return result;
			}
		}

		public override bool CanSeek
		{
			get
			{
				bool result = CryptoProvider.CanSeekStream(this.inner, 561, 594);
				return result;
			}
		}

		public override bool CanWrite
		{
			get
			{
				bool result = BlowfishDecryptor.StreamCanWrite(this.inner, 202, 166);
				return result;
			}
		}

		public override void Flush()
		{
			IdeaEncryptor.FlushStream(this.inner, 70, 110);
		}

		public override long Length
		{
			get
			{
				long length = BribeNexSSLException.k(this.inner, 269, 256);
				return length;
			}
		}

		public override long Position
		{
			get
			{
				long position = HmacSha384.GetPosition(this.inner, 500, 442);
				return position;
			}
			set
			{
				StreamPositionHelper.SetStreamPosition(this.inner, value, 422, 448);
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = StreamReadHelper.P(this.inner, buffer, offset, count, 229, 177);
			return read;
		}

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			long position = ReflectionMethodLocator.N(this.inner, offset, origin, 963, 1007);
			return position;
		}

		public override void SetLength(long value)
		{
			StreamResizer.h(this.inner, value, 667, 657);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			Asn1AttributeSet.x(this.inner, buffer, offset, count, 735, 670);
		}

		public override void Close()
		{
			// The base Close runs first, and then the inner stream is closed if there is one.
			base.Close();
			bool hasInner = this.inner != null;
			if (hasInner)
			{
				Digest160.CloseStream(this.inner, 251, 168);
			}
		}

		public StreamWrapper(System.IO.Stream inner)
		{
			this.inner = inner;
		}

		internal static byte[] ComputeHash(HashAlgorithm algorithm, byte[] data, int key1, int key2)
		{
			return algorithm.ComputeHash(data);
		}

		internal static bool StartsWithText(string text, string prefix, int key1, int key2)
		{
			return text.StartsWith(prefix);
		}

		internal static bool TryParseAddress(string text, ref IPAddress address, int key1, int key2)
		{
			return IPAddress.TryParse(text, out address);
		}

		internal static bool TryParseInt(string text, ref int value, int key1, int key2)
		{
			return int.TryParse(text, out value);
		}
	}

	internal sealed class StreamAdapter2 : System.IO.Stream
	{
		/// <summary>
		/// Every member below forwards to this stream exactly as StreamWrapper does, through the
		/// same helpers.
		/// </summary>
		private System.IO.Stream inner;

		public override bool CanRead
		{
			get
			{
				bool result = PasswordKeyDerivation.CanReadStream(this.inner, 627, 630);
				return result;
			}
		}

		public override bool CanSeek
		{
			get
			{
				bool result = CryptoProvider.CanSeekStream(this.inner, 575, 604);
				return result;
			}
		}

		public override bool CanWrite
		{
			get
			{
				bool result = BlowfishDecryptor.StreamCanWrite(this.inner, 542, 626);
				return result;
			}
		}

		public override void Flush()
		{
			IdeaEncryptor.FlushStream(this.inner, 933, 909);
		}

		public override long Length
		{
			get
			{
				long length = BribeNexSSLException.k(this.inner, 328, 325);
				return length;
			}
		}

		public override long Position
		{
			get
			{
				long position = HmacSha384.GetPosition(this.inner, 703, 753);
				return position;
			}
			set
			{
				StreamPositionHelper.SetStreamPosition(this.inner, value, 809, 847);
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = StreamReadHelper.P(this.inner, buffer, offset, count, 385, 469);
			return read;
		}

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			long position = ReflectionMethodLocator.N(this.inner, offset, origin, 54, 26);
			return position;
		}

		public override void SetLength(long value)
		{
			StreamResizer.h(this.inner, value, 614, 620);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			Asn1AttributeSet.x(this.inner, buffer, offset, count, 321, 256);
		}

		public override void Close()
		{
			// The base Close runs first, and then the inner stream is closed if there is one.
			base.Close();
			bool hasInner = this.inner != null;
			if (hasInner)
			{
				Digest160.CloseStream(this.inner, 203, 152);
			}
		}

		public StreamAdapter2(System.IO.Stream inner)
		{
			this.inner = inner;
		}

		internal static double NextRandomDouble(System.Random random, int key1, int key2)
		{
			return random.NextDouble();
		}

		internal static bool PathExists(System.IO.FileSystemInfo info, int key1, int key2)
		{
			return info.Exists;
		}

		internal static bool HasFileExtension(string text, int key1, int key2)
		{
			// When key1 XOR key2 is 36 the answer comes from MelmeTro.DortaRo.GetAsBool. Any other
			// pair uses Path.HasExtension, which is true when the last path segment has a dot
			// followed by at least one character.
			if ((key2 ^ key1) == 36)
			{
				return MelmeTro.DortaRo.GetAsBool(text);
			}
			return System.IO.Path.HasExtension(text);
		}

		/// <summary>
		/// Passes store, context and disposition unchanged to
		/// WinSSL.CertAddCertificateContextToStore.
		/// </summary>
		internal static bool AddCertToStore(System.IntPtr store, System.IntPtr context, int disposition, int key1, int key2)
		{
			return WinSSL.CertAddCertificateContextToStore(store, context, disposition);
		}
	}
}
