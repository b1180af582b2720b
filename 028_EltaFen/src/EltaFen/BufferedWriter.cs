/*
 * Collects single bytes in a 1000-byte buffer and passes them, along with larger direct writes, to
 * the wrapped StreamAdapter2 and to the ParseTable listener, each only when it is present. Every
 * write path first drains the pending buffered bytes, so output order matches call order. When
 * there is no listener, AddEntry records named positions in the underlying stream and SeekToEntry
 * jumps back to one of them. SeekToEntry also saves the position it left, so RestorePosition can
 * return there.
 */
using System;
using System.Collections;
using System.Web;
using System.Runtime.InteropServices;
using System.IO;
using MelmeTro;
using System.Web.Security;
using System.Timers;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Management;
using nsoftware.Sys.Internal.Public;

using EltaFen;
namespace EltaFen {
	internal sealed class BufferedWriter : StreamBase 
	{
		/// <summary>
		/// Keys and Offsets are parallel lists: Offsets[i] holds the base-stream position recorded
		/// for the name in Keys[i].
		/// </summary>
		internal ObjectList Keys = new ObjectList();
		internal ObjectList Offsets = new ObjectList();
		internal long StartPosition = 0;
		private ParseTable listener = null;
		internal byte[] buffer = new byte[1000];
		/// <summary>
		/// Number of pending bytes in buffer, from 0 to buffer.Length.
		/// </summary>
		internal int used = 0;
		private MelmeTro.BeldeVio.WriteItem.StreamHolder holder = new MelmeTro.BeldeVio.WriteItem.StreamHolder();



		public void SetFlag(bool b)
		{
			holder.IsOpen = b;
		}

		public BufferedWriter( StreamAdapter2 b, ParseTable  f )
		{
			bool i = false;
			holder.IsOpen = i;
			object j = b;
			holder.Stream = j as StreamAdapter2;
			listener = f;
		}

		public void Write( byte []  b, int  f, int  i )
		{
			// Buffered bytes go out before b so they keep their order. For example, three
			// WriteByte calls followed by Write(data, 0, 5) emit those 3 bytes and then the 5. A
			// call with a count of 0 only drains the buffer.
			if ( used != 0 ) 
			{
				if ( holder.Stream != null ) 
					holder.Stream.WriteBytes( buffer, 0, used );
				if ( listener != null ) 
					listener.D( buffer, 0, used );
				used = 0;
			} 
			if ( i != 0 ) 
			{
				if ( holder.Stream != null ) 
					holder.Stream.WriteBytes( b, f, i );
				if ( listener != null ) 
					listener.D( b, f, i );
			}
		}

		public void WriteByte(int  b)
		{
			// The buffer is drained only when it is full, so the 1001st byte triggers a 1000-byte
			// write and is then stored at index 0.
			if ( used == buffer.Length ) 
			{
				if ( holder.Stream != null ) 
					holder.Stream.WriteBytes( buffer, 0, buffer.Length );
				if ( listener != null ) 
					listener.D( buffer, 0, buffer.Length );
				used = 0;
			}
			buffer[used++] = (byte)b;
		}

		public void Finish()
		{
			Write( null, 0, 0 );
			if ( holder.Stream != null ) 
				holder.Stream.Flush();
		}

		public void Commit()
		{
			Write( null, 0, 0 );
			if ( holder.Stream != null ) 
			{
				// The stream is closed only if SetFlag(true) was called; the constructor leaves
				// IsOpen false.
				if ( holder.IsOpen ) 
					holder.Stream.Close();
			} 
		}

		public void AddEntry(string  b)
		{
			if ( holder.Stream != null && listener == null ) 
			{
				// Draining first makes the recorded position include every byte already written.
				Write( null, 0, 0 );
				ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>(Keys, b, 600, 606);
				Offsets.Add(NamedPayload.GetStreamPosition<System.IO.Stream>(holder.Stream.BaseStream, 426, 402));
			}
		}

		public bool SeekToEntry(string  b)
		{
			if ( listener == null && holder.Stream != null && KeyOidHelpers.GetStreamCapability<System.IO.Stream>(holder.Stream.BaseStream, 'Ǟ', 428) ) 
			{
				Write( null, 0, 0 );
				StartPosition = (long)NamedPayload.GetStreamPosition<System.IO.Stream>(holder.Stream.BaseStream, 483, 475);
				// The search runs from the last entry, so a name added twice resolves to its
				// latest position. If no name matches, the method returns false having only
				// drained the buffer and saved StartPosition.
				for ( int  f = Keys.t()-1; f >= 0; f-- )
				{
					if ( S3FileService.S3Location.StringEquals<string, string>((string )Keys.G(f), b, 866, 792) ) 
					{
						LastProcessor.SeekStream<System.IO.Stream>(holder.Stream.BaseStream, (long)Offsets.G(f), System.IO.SeekOrigin.Begin, '̞', 868);
						return true;
					} 
				}
				return false;
			} 
			else 
			{
				return false;
			}
		}

		public void RestorePosition()
		{
			if ( listener == null && holder.Stream != null && KeyOidHelpers.GetStreamCapability<System.IO.Stream>(holder.Stream.BaseStream, '7', 69) ) 
			{
				Write( null, 0, 0 );
				holder.Stream.BaseStream.Seek(StartPosition, System.IO.SeekOrigin.Begin);
			}
		}

		public bool CanSeek()
		{
			if ( listener == null && holder.Stream != null && KeyOidHelpers.GetStreamCapability<System.IO.Stream>(holder.Stream.BaseStream, 'Ⱥ', 584) ) 
			{
				return false;
			}
			else 
			{
				return true;
			}
		}

		internal static int Encrypt<T0>(byte[] b, int f, int i, int j, T0 k, short l, int m) where T0 : nsoftware.Sys.Internal.Public.SecHandle
		{
			return nsoftware.Sys.Internal.Public.SSLSockFilter.Encrypt(b, f, i, j, k);
		}

		internal static byte[] ExportPfxStore<T0>(int b, nint f, nsoftware.Sys.Internal.Public.CRYPT_BLOB i, T0 j, uint k, char l, short m) where T0 : class
		{
			return nsoftware.Sys.Internal.Public.CertMgrLib.GetPFXExportCertStore(b, f, i, (string)(object)j, k) as byte[];
		}

		internal static void EndRequest<T0>(T0 b, int f, short i) where T0 : System.Web.HttpApplication
		{
			b.CompleteRequest();
		}



		[StructLayout(LayoutKind.Auto)]
		internal struct BufferState {
			internal int Start;
			internal int Length;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct WriterState {
			internal string Name;
			internal ArgumentTable Arguments;
			internal NamespaceDeclaration Declaration;
			internal TextBuffer Text;
		}
} 
}
