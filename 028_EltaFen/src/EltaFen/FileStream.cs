using System;
using System.Data;

namespace EltaFen
{
	/// <summary>
	/// This class represents a zip output stream.
	/// </summary>
	internal sealed class ZipWriter : Bo, IDataListener
	{
		public const int  FlagEncrypted = 1;

		public const int  FlagMaxCompression = 2;

		public const int  FlagFastCompression = 4;

		public const int  FlagSuperFast = 8;

		/// <summary>
		/// Encryption header written before the data of an encrypted entry.
		/// </summary>
		internal byte[] cipherHeader;
 
		/// <summary>
		/// Variable containing total number of uncompressed bytes written for the current entry.
		/// </summary>
		internal long entryBytes;

		/// <summary>
		/// Offset of the next local header in the archive.
		/// </summary>
		internal long archiveOffset;

		/// <summary>
		/// Contains the character encoding to be used.
		/// </summary>
		internal string encodingName;

		/// <summary>
		/// This object is used to hold the current entry and its checksum.
		/// </summary>
		private ArchiveStreamService.TransferState state;

		/// <summary>
		/// Number of closed entries and archive offset at the last restore point.
		/// </summary>
		private int restoreEntryCount;

		private long restoreArchiveOffset;

//------------------------------------------------------------------

		/// <summary>
		/// Prepares the traditional encryption keys and the encryption header.
		/// </summary>
		/// <param name="password">Password bytes of the entry.</param>
		/// <param name="crc">Checksum of the entry.</param>
		/// <param name="dosTime">DOS date and time of the entry.</param>
		/// <param name="useDescriptor">Whether a data descriptor follows the data.</param>
		private void InitTraditionalEncryption(byte[] password, long crc, int dosTime, bool useDescriptor) {
			this.cipher = new KeyState(password);
			cipherHeader = new byte[ 12 ];

			using( System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create() ) {
				rng.GetBytes( cipherHeader );
			}

			// With a descriptor, byte 11 takes the high byte of the low word of dosTime, because
			// the CRC is not yet known. Without one, bytes 10 and 11 take the top two CRC bytes,
			// so the CRC must already be set when the entry is put.
			bool n = !useDescriptor;
			if( !n ) {
				cipherHeader[ 11 ] = (byte)( dosTime >> 8 );
			} else {
				cipherHeader[ 10 ] = (byte)( crc >> 16 );
				cipherHeader[ 11 ] = (byte)( crc >> 24 );
			}

			System.Byte t;
			int y = 0;
			n = y < 12;
			// For each byte, the keystream byte is taken before the keys are updated with the
			// plain byte. Swapping these two steps changes every following byte.
			while (n) {
				t = (byte)( cipherHeader[ y ] ^ this.cipher.DecryptByte() );
				this.cipher.UpdateKeys( cipherHeader[ y ] );
				cipherHeader[ y ] = t;
				y++;
				n = y < 12;
			}
		}

//------------------------------------------------------------------

		public void SetComment( string  e ) {
			p = e;
		}

		public void SetZip64( bool  e ) {
			bee = e;
		}
		
//------------------------------------------------------------------
// public metadata
//------------------------------------------------------------------

		/// <summary>
		/// Constructor for the zip output stream.
		/// </summary>
		/// <param name="e">Output stream to write the archive to.</param>
		/// <param name="f">Name of the character encoding to use.</param>
		public ZipWriter(StreamBase  e, string  f) : base(e) {
			this.state = new ArchiveStreamService.TransferState();
			this.bee = false;
			this.p = "";
			this.bef = null;
			object j = null;
			this.state.Source = j as ArchiveEntry;
			this.L = new ObjectList();
			this.state.Destination = new uu() as uu;
			this.entryBytes = new System.Int64();
			this.archiveOffset = new System.Int64();
			this.encodingName = "";
			this.encodingName = f;
		}

//------------------------------------------------------------------

		/// <summary>
		/// Constructor for the zip output stream.
		/// </summary>
		/// <param name="e">Output stream to write the archive to.</param>
		/// <param name="f">Compressor to use.</param>
		/// <param name="j">Name of the character encoding to use.</param>
		public ZipWriter(StreamBase  e, DeflaterBase  f, string  j) : base(e, f) {
			this.state = new ArchiveStreamService.TransferState();
			this.bee = false;
			this.p = "";
			this.bef = null;
			object n = null;
			bool l;
			this.state.Source = n as ArchiveEntry;
			this.L = new ObjectList();
			this.state.Destination = new uu() as uu;
			this.entryBytes = new System.Int64();
			this.archiveOffset = new System.Int64();
			this.encodingName = "";
			this.encodingName = j;
			// A compressor that is an IEncoder is passed this writer.
			l = !(f is IEncoder );
			if( !l ) {
				((IEncoder)f).lr( this );
			}
		}
//------------------------------------------------------------------

		/// <summary>
		/// Add a vector of entries.
		/// </summary>
		/// <param name="e">Entries to add to the Zip.</param>
		public void  AddEntries( ArchiveEntry [] e ) {
			int f = 0;
			bool j = f < e.Length;
			while (j) {
				ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>( this.L, e[f], 459, 461 );
				f++;
				j = f < e.Length;
			}
		}

//------------------------------------------------------------------

		/// <summary>
		/// Sets the offset of the next local header in the archive.
		/// </summary>
		/// <param name="e">Offset in the archive.</param>
		public void SetArchiveOffset( long e ) {
			archiveOffset = e;
		}
		
		/// <summary>
		/// Returns the general purpose bit flags for the entry.
		///		Bit 0:  If set, indicates that the file is encrypted.
		///		Bit 1-2 Compression option of the deflate method.
		///		Bit 3:	If this bit is set, the fields crc-32, compressed 
		///				size and uncompressed size are set to zero in the 
		///				local header.
		/// </summary>
		/// <param name="e">Entry to get the flags for.</param>
		int GetGeneralPurposeFlags( ArchiveEntry e ) {
			int f;
			bool j;
			bool l;
			bool n;
			bool t;
			
			// Any value of Ek() other than -1 is returned unchanged and overrides every computed
			// bit.
			j = e.Ek() == -1;
			if( !j ) {
				f = e.Ek();
			} else {
				f = 0;
				j = !e.b();
				if( !j ) {
					f |= 1;
				}
				
				// IsSpanned always returns false on RestorableStream, so bit 3 is never set
				// through it.
				j = !this.bed.IsSpanned();
				if( !j ) {
					f |= 8;
				}
	 
				// Bits 1 and 2 are set only for methods 8 and 9. o() values 1, 2 and 6 give 6, 4
				// and 2, and any other value leaves them clear.
				l = e.k() != 8 && !(e.k() == 9 );
				if( !l ) {
					n = !(e.o() == 1 );
					if( !n ) {
						f |= 6;
					} else {
						n = !(e.o() == 2 );
						if( !n ) {
							f |= 4;
						} else {
							t = !(e.o() == 6 );
							if( !t ) {
								f |= 2;
							}
						}
					}
				}
			}
			return f;
		}
		
		public void MarkRestorePoint() {
			// Without a RestorableStream no mark is set and nothing is reported. A later RollBack
			// then throws.
			bool e = !(this.bed is RestorableStream );
			if( !e ) {
				((RestorableStream)this.bed).MarkRestorePoint( "restore" );
				this.restoreEntryCount = ( this.L != null ) ? this.L.t() : 0;
				this.restoreArchiveOffset = this.archiveOffset;
			}			
		}
		
		public void RollBack() {
			bool e;
			ZipWriter writer = this;
			object f = null;
			writer.state.Source = f as ArchiveEntry;
			e = !(this.bed is RestorableStream );
			if( !e ) {
				// RollBack works only on a RestorableStream. TryRestore seeks to the newest
				// "restore" mark, RewindToMark truncates the file there, and Finish then writes
				// the central directory from L.
				e = ((RestorableStream)this.bed).TryRestore( "restore" );
				if( !e ) {
					throw new ArchiveException(199, "Unable to restore file.");
				} else {
					((RestorableStream)this.bed).RewindToMark();
					if( this.L != null ) {
						this.L.RemoveRange( this.restoreEntryCount, this.L.t() - this.restoreEntryCount );
						this.archiveOffset = this.restoreArchiveOffset;
					}
					this.Finish();
				}
			} else {
				throw new ArchiveException(199, "No restore point marked.");
			}
		}
		
		public void PutNextEntry( ArchiveEntry e ) {
			bool t = !(this.L == null );
			if( !t ) {
				throw new ArchiveException(199, "Can't put another zip entry -- stream was finished!");
			}

			int f = e.k();
			t = !(f == 0 );
			if( !t ) {
				e.k( e.c() );
			}
			
			// An entry still open is closed first, so its sizes are final before this entry's
			// offset is recorded.
			t = !(this.state.Source != null );
			if( !t ) {
				this.CloseEntry();
			}
			
			e.nO( this.archiveOffset );
			e.X( f );

			this.k(0x04034b50); //Write the File Entry Header
			this.v(e.Eu()); //Version Needed
			this.v(this.GetGeneralPurposeFlags(e)); //General Purpose
			this.v(e.i()); //Compression Method
			this.k(e.GetDosTime()); //DOS date and time
			// This marks the position of the CRC field. CloseEntry seeks back here to patch the
			// CRC and sizes once they are known.
			this.bed.MarkRestorePoint( "descriptor" ); //Store the file data offset
			
			this.k(00000000);//CRC-32 = 0
			this.k(00000000);//Compressed size = 0
			this.k(00000000);//Uncompressed size = 0

			object o = this.EncodeName( e.GetName() );
			t = !(e.J( ));
			if( !t ) {
				e.AppendExtraData( );
			}
			
			int u = e.Ex( ).Length; //Extra Data Length
			// When IsEncrypted() holds, 20 bytes are reserved after the name: 4 for header id and
			// data size, then 8 for each size. CloseEntry counts the same 20 in archiveOffset, so
			// both places must change together.
			int y = e.IsEncrypted( ) ? 20 : 0; // the Zip64 extension header     
			
			this.v( (o as byte[]).Length ); //File Name Length
			this.v( u + y ); //Extra Data Length
			
			this.bed.Write( o as byte[],  0,  (o as byte[]).Length );
			
			t = !(e.IsEncrypted( ));
			if( !t ) {
				// This marks the reserved block so CloseEntry can seek back and fill it.
				this.bed.MarkRestorePoint( "zip64header" );
				this.k( 0 ); //Header Id and Data Size
				this.H( 0L ); //Uncompressed Size
				this.H( 0L ); //Compressed Size
			}
			
			this.bed.Write( e.Ex( ),  0,  u );
			this.entryBytes = 0;
			this.state.Source = e;
			this.state.Destination.k( );
			
			bool f1, f2;
			f1 = f == 8;
			f2 = f == 98;
			t = f == 12;
			// These are the methods that go through the compressor. It is reset so no state
			// carries over from the previous entry.
			if( f1 || f2 || t ) {
				base.T.Reset( );
			}

			t = !(e.b( ));
			if( !t ) {
				t = !(e.J( ));
				if( !t ) {
					// The AES key material is created once and reused for later entries. An
					// explicit salt from EN() overrides it and forces stored-salt mode.
					t = !(this.bef == null );
					if( !t ) {
						this.bef = new AesKeyMaterial( );
						this.bef.SetUseStoredSalt( !e.EE( ) );
					}
					
					t = !(e.EN( ) != null && e.EN( ).Length > 0 );
					if( !t ) {
						this.bef.salt = e.EN( );
						this.bef.SetUseStoredSalt( true );
					}

					this.bed = new AesEncryptStream( this.bed, e.Ew( ),  e.GetPasswordBytes( ), this.bef );
					this.cipher = null;
				} else {
					this.InitTraditionalEncryption( e.GetPasswordBytes( ), e.t( ), e.GetDosTime( ), e.u( ) );
					this.bed.Write(cipherHeader, 0, cipherHeader.Length);
				}
			} else {
				this.cipher = null;
			}
		}
//------------------------------------------------------------------

		/// <summary>
		/// Closes the current entry.
		/// </summary>
		public void CloseEntry() {
			bool f;
			bool l = !(this.state.Source == null );
			if( !l ) {
				throw new ArchiveException(199, "current entry is null");
			}

			long j;
			l = this.state.Source.k() != 8 && this.state.Source.k() != 98 && !(this.state.Source.k() == 12 );
			if( !l ) {
				base.Finish( );
			}
			
			// For compressed methods the stored size is the compressor's output total. For other
			// methods it equals the bytes written.
			j = this.state.Source.k() == 8 || this.state.Source.k() == 98 || this.state.Source.k() == 12 ? base.T.GetTotalBytes() : this.entryBytes;
			l = !(this.state.Source.GetPasswordBytes( ).Length > 0 && this.state.Source.b( ) );
			if( !l ) {
				l = this.state.Source.J( );
				if( !l ) {
					l = !(this.state.Source.u( ));
					if( !l ) {
						this.state.Source.i( this.state.Destination.B( ) );
					}
					// This adds the 12-byte traditional encryption header, which counts as stored
					// data.
					j += this.cipherHeader.Length;
				} else {
					// This unwraps the AES stream set up by PutNextEntry, so the next entry writes
					// to the underlying stream again. The entry's CRC is set to 0.
					AesEncryptStream aes = (AesEncryptStream)this.bed;
					this.bed = aes.GetBaseStream( );
					j += aes.GetBytesWritten( );
					this.state.Source.i( 0 );
				}
			} else {
				this.state.Source.i( this.state.Destination.B( ) );
			}						
			
			this.state.Source.p( this.entryBytes );
			this.state.Source.k( j );
			
			this.archiveOffset += j;
			// This adds the local header's size to archiveOffset: 30 fixed bytes, the name, the
			// extra data and the 20 reserved bytes. It must match what PutNextEntry wrote.
			// Example: a 5-byte name, no extra data, IsEncrypted() false and j = 100 give 100 + 30
			// + 5 = 135.
			this.archiveOffset += 30 + this.EncodeName( this.state.Source.GetName( ) ).Length + this.state.Source.Ex( ).Length + ( this.state.Source.IsEncrypted( ) ? 20 : 0 );

			// This seeks back to the CRC field of the local header when a "descriptor" mark
			// exists. A data descriptor is written instead when u() holds or no such mark can be
			// restored.
			f = !this.state.Source.u( ) && this.bed.TryRestore( "descriptor" );
			l = this.state.Source.u( ) ? false : f;
			if( !l ) {
				this.k(0x08074b50); // Write out the descriptor

				//Data Checksum
				this.k( (int)this.state.Source.t( ) );

				l = !this.bee;
				if( !l ) {
					// With bee set, the sizes take 8 bytes each, so the descriptor grows from 16
					// to 24 bytes: 4 signature, 4 CRC, 8 and 8 sizes.
					this.H( j );
					this.H( this.entryBytes );
					this.archiveOffset += 8;
				} else {
					this.k( (int)j );
					this.k( (int)this.entryBytes );
				}
				this.archiveOffset += 16;
				this.bed.Sync( );
				this.state.Source.nC( this.bee ? 24 : 16 );
			} else {
				l = !f;
				if( !l ) {
					this.k( (int)this.state.Source.t( ) ); //CRC-32
					l = !(this.state.Source.IsEncrypted( ));
					if( !l ) {
						// Both 4-byte size fields get -1 (0xFFFFFFFF) because the real sizes go
						// into the reserved 8-byte block.
						this.k(-1);
						this.k(-1);
						// TryRestore saved the end-of-data position before seeking back into the
						// local header. Returning there first makes the next TryRestore save that
						// same end position, so the final WriteSavedPosition lands after the data
						// again.
						this.bed.WriteSavedPosition( );
						this.bed.TryRestore( "zip64header" );
						// This fills the 20 bytes reserved in PutNextEntry: header id 1, data size
						// 16, then the two 8-byte sizes, uncompressed first.
						this.v( 1 );
						this.v( 16 );
						this.H( this.entryBytes );
						this.H( j );
					} else {
						this.k( (int)j );
						this.k( (int)this.entryBytes );
					}
					this.bed.WriteSavedPosition( );
				}
			}

			ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>( this.L, this.state.Source, 896, 902 );
			ZipWriter writer = this;
			object k = null;
			writer.state.Source = k as ArchiveEntry;
		}
		
		#region Overrides of StreamOp

		/// <summary>
		/// Write a buffer to the output stream.
		/// </summary>
		/// <param name="e">byte[] buffer that contains the data to write to the stream.</param>
		/// <param name="f">Position in buffer to start reading bytes to write.</param>
		/// <param name="j">Length of bytes to write to the stream.</param>
		public override void  Write( byte[] e, int f, int j ) {
			int l, p;
			bool n = !(this.state.Source == null );
			if( !n ) {
				throw new ArchiveException(199, "current entry is null");
			}
			
			// For a password entry without u(), the CRC is already fixed in the encryption header,
			// so the data is not fed to the checksum.
			n = this.state.Source.GetPasswordBytes( ).Length != 0 && !this.state.Source.u( );
			if( !n ) {
				this.state.Destination.l( e, f, j );
			}
			
			bool t;
			n = !(this.state.Source.k() == 0 );
			if( !n ) {
				n = !this.state.Source.R( );
				if( !n ) {
					// This encrypts the caller's buffer in place, so after the call it holds
					// ciphertext.
					for( l = f; l < f + j; l++ ) {
						p = (byte)( e[ l ] ^ this.cipher.DecryptByte() );
						this.cipher.UpdateKeys( e[ l ] );
						e[ l ] = (byte)p;
					}
				}
				this.bed.Write( e,  f,  j );
			} else {
				t = !(this.state.Source.k() == 12 );
				if( !t ) {
					this.WriteInChunks( e, f, j );
				} else {
					base.Write( e, f, j );
				}
			}
			// This counts uncompressed bytes whatever the method, which is why CloseEntry uses it
			// as the uncompressed size.
			this.entryBytes += j;			
		}
//------------------------------------------------------------------

		/// <summary>
		/// Passes the data to the compressor in chunks of at most 1000 bytes.
		/// </summary>
		/// <param name="e">Buffer holding the data to be written to the stream.</param>
		/// <param name="f">Position in buffer to start reading.</param>
		/// <param name="j">Length of data after pos to be written.</param>
		private void WriteInChunks( byte[] e, int f, int j ) {
			int l;
			bool n = j > 0;
			while (n) {
				// Data reaches the compressor in slices of at most 1000 bytes. Example: 2500 bytes
				// go in as 1000, 1000 and 500. A length of zero or less passes nothing.
				l = j < 1000 ? j : 1000;
				base.T.SetInputRange( e, f, l );
				base.T.Process( null,  0,  0 );
				f += l;
				j -= l;
				n = j > 0;
			}
		}

		/// <summary>
		/// Writes the data; an error from the write is passed on.
		/// </summary>
		public void WriteQuietly( byte[] e, int f, int j ) {
			if( f != 0 ) {
				byte[] part = new byte[j];
				System.Array.Copy( e, f, part, 0, j );
				e = part;
			}
			this.s( e, j );			
		}
		#endregion

		/// <summary>
		/// Encodes the string using the instance's current encoding.
		/// </summary>
		/// <param name="e">string to encode.</param>
		/// <returns>The encoded byte array.</returns>
		private byte[] EncodeName( string  e ) {
			byte[] ifa;
			try {
				// An empty encoding name selects the default encoding. An encoding failure is
				// rethrown as IOException naming the encoding.
				bool dx = !(S3FileService.S3Location.StringEquals<string, string>( this.encodingName, "", 284, 358 ) );
				if( !dx ) {
					ifa = CertificateCodec.EncodeDefaultBytes( e ) as byte[];
				} else {
					ifa = CertificateCodec.EncodeWithEncodingName( e,  this.encodingName ) as byte[];
				}
			} catch( ArchiveException ) {
				throw new System.IO.IOException(AttributeEncoder.JoinText<string,string,string>("Invalid encoding ", this.encodingName, ".", 'ϳ', 933 ));
			}
		 
			return ifa;
		}
		 					
//------------------------------------------------------------------

		/// <summary>
		/// Throws an exception if current entry needs Zip64 storage but Zip64 format has not been used.
		/// </summary>
		/// <param name="e">Entry to check for Zip64 use.</param>
		private void CheckZip64( ArchiveEntry e ) {
			// IOException unless the entry has IsEncrypted() set and bee is on.
			bool f = e.IsEncrypted( );
			if( !f ) {
				throw new System.IO.IOException("Expected to be writing Zip64 format archive.");
			}
			f = this.bee;
			if( !f ) {
				throw new System.IO.IOException("Expected to be writing Zip64 format archive.");
			}
		}

//------------------------------------------------------------------
		
		/// <summary>
		/// Write out the Zip64 end of central directory record and locator.
		/// </summary>
		/// <param name="e"> Total number of entries.</param>
		/// <param name="f">Size of the central directory.</param>
		public void WriteZip64EndRecord( int e, int f ) {
			k(0x06064b50); // End of central dir 64 signature.
			// 44 is the record size after the signature and this field: 2 + 2 + 4 + 4 + 8 + 8 + 8
			// + 8.
			H( 44 );
			this.v( 45 ); 
			this.v( 45);
			// This writes 8 zero bytes covering the two 4-byte disk number fields.
			H( 0 );
			H( e );
			H( e );
			H( f );
			H( this.archiveOffset );
			
			k( 0x07064b50 ); // Central End of central dir 64 signature.
			k( 0 );//Starting disk number of the zip 64 end of central dir record, always 0.
			// The Zip64 end record starts right after the central directory, at its start offset
			// plus its size f.
			H( this.archiveOffset + f );
			k( 1 );
		}
		 
//------------------------------------------------------------------

		/// <summary>
		/// Writes the central directory and finishes the archive.
		/// </summary>
		public override void Finish() {
			bool e, f, j, t;
			e = !(this.L == null );
			if( !e ) {
			} else {
				e = this.state.Source == null;
				if( !e ) {
					this.CloseEntry();
				}
				object n = this.EncodeName( this.p );
				int ae = 0;
				int z = 0;
				j = z < this.L.t();
				while (j) {
					object q = (ArchiveEntry)this.L.G( z );
					int af = 0;
					int method = (q as ArchiveEntry).i();
					k(0x02014b50);
					this.v( (q as ArchiveEntry).Eu() ); //Version Made By
					this.v( (q as ArchiveEntry).Eu() ); // Version Needed
					this.v( this.GetGeneralPurposeFlags( q as ArchiveEntry) ); //General Purpose 
					this.v( (int)(short)method ); //Compression Method
					k( (q as ArchiveEntry).GetDosTime() ); //DOS date & time
					k( (int)(q as ArchiveEntry).t() ); //CRC-32
					long w = (q as ArchiveEntry).p();
					// Each size or offset above the 32-bit limit gets -1 in the fixed field plus 8
					// bytes in the extended block. Example: only the offset over the limit gives
					// af = 8 + 4 header bytes = 12.
					e = !(w > ZipConstants.MaxZip32Size );
					if( !e ) {
						this.CheckZip64( (ArchiveEntry)q );
						k( -1 );
						af += 8;
					} else {
						k( (int)w ); //Compressed Size
					}
					long x = (q as ArchiveEntry).c();
					e = !(x > ZipConstants.MaxZip32Size );
					if( !e ) {
						this.CheckZip64( (ArchiveEntry)q );
						k( -1 );
						af += 8;
					} else {
						k( (int)x ); //Uncompressed Size
					}
					long y2 = (q as ArchiveEntry).Ei();
					e = !(y2 > ZipConstants.MaxZip32Size );
					if( !e ) {
						this.CheckZip64( (ArchiveEntry)q );
						af += 8;
					}
					e = !(af > 0);
					if( !e ) {
						af += 4;
					}
					object aa = this.EncodeName( (q as ArchiveEntry).GetName() );
					this.v( (aa as byte[]).Length ); //File Name Length
					object ab = (q as ArchiveEntry).Ex();
					this.v( (ab as byte[]).Length + af ); //Extra Data Length
					object ac = EncodeName( (q as ArchiveEntry).Eg() );
					this.v( (ac as byte[]).Length ); //File Comment Length
					this.v( 0 ); //Disk Number Start
					this.v( (q as ArchiveEntry).Et() ? 1 : 0 ); //Internal file attributes
					e = !Matcher.EndsWithText<string,string>( (q as ArchiveEntry).GetName(), "/", 324, 369) || 
					    ( ( (q as ArchiveEntry).ES() & 16 ) != 0 );
				    if( !e ) {
						throw new System.IO.IOException("Mismatch in directory attribute.");
					}
					k( (q as ArchiveEntry).ES() ); // External file attributes
					e = !(y2 > ZipConstants.MaxZip32Size );
					if( !e ) {
						k( -1 );
					} else {
						k( (int)y2 ); //Relative Offset of Local Header
					}

					this.bed.Write( (byte[])aa, 0, (aa as byte[]).Length );
					e = !(af > 0);
					if( !e ) {
						// The extended block holds uncompressed size, compressed size and offset
						// in that order, each only when it is over the limit.
						this.v( 1 );
						this.v( af - 4 );
						e = !(x > ZipConstants.MaxZip32Size );
						if( !e ) {
							this.H( x );
						}
						f = !(w > ZipConstants.MaxZip32Size );
						if( !f ) {
							this.H( w );
						}
						e = !(y2 > ZipConstants.MaxZip32Size );
						if( !e ) {
							this.H( y2 );
						}
					}
					this.bed.Write( (byte[])ab, 0, (ab as byte[]).Length );
					this.bed.Write( ac as byte[], 0, (ac as byte[]).Length );
					// 46 is the fixed central header size. ae ends as the size of the whole
					// central directory.
					ae += ( 46 + (aa as byte[]).Length + af + (ab as byte[]).Length + (ac as byte[]).Length );
					z++;
					j = z < this.L.t();
				}
				t = !(this.bee);
				if( !t ) {
					this.WriteZip64EndRecord( this.L.t(), ae );
				}
				k( 0x06054b50 ); //End of central directory.
				this.v( 0 ); //Number of the disk
				this.v( 0 ); //Disk containing the start of the Central Dir
				// 65534 entries or more are written as -1, which becomes 0xFFFF after the short
				// cast.
				int l = this.L.t() >= 65534 ? -1 : this.L.t();
				this.v( (int)(short)l ); //Number of entries on this disk
				this.v( (int)(short)l ); //Total entries
				k( ae ); //Size of central directory
				// archiveOffset is still the start of the central directory here, because the loop
				// does not advance it.
				int y = this.archiveOffset > ZipConstants.Zip64ThresholdBytes ? -1 : (int)this.archiveOffset;
				k( y ); //Offset of the central directory
				this.v( (n as byte[]).Length ); //Comment length
				this.bed.Write( (byte[])n,  0,  (n as byte[]).Length );
				this.bed.Sync();

				// Setting L to null makes later Finish calls do nothing and makes PutNextEntry
				// throw.
				this.L = null;
			}
		}
		
		#region Overrides of StreamOp
	
		public override void Close() {
			try {
				this.Finish();
			} finally {
				this.bed.CloseStream();
			}
		}
		#endregion

//------------------------------------------------------------------
		/// <summary>
		/// Converts the value to a date.
		/// </summary>
		/// <returns>The date represented by the value.</returns>
		internal static System.DateTime ConvertToDateTime<T0>( T0 e, short key, int salt ) {
			return System.Convert.ToDateTime( (object)e );
		}
	}



//------------------------------------------------------------------
//------------------------------------------------------------------
//------------------------------------------------------------------
	
	internal sealed class ZipWriterFacade : yq {
		private ZipWriter writer;

		public void AddEntries( ArchiveEntry[] b ) {
			this.writer.AddEntries( b );
		}
		
		public void SetZip64( bool b ) {
			this.writer.SetZip64( b );
		}
		
		public void SetArchiveOffset( long b ) {
			this.writer.SetArchiveOffset( b );
		}
		
		public void SetCompressionLevel( int b ) {
			((Bo)this.writer).E( b );
		}
		
		public void SetCommitOnDispose( bool b ) {
			this.writer.bed.SetCommitOnDispose( b );
		}
		
//------------------------------------------------------------------

		public ZipWriterFacade( RandomAccessFile  f, DeflaterBase  j, string  n ) {
			this.writer = new ZipWriter( new RestorableStream( f ) as StreamBase, j, n );
		}

		public ZipWriterFacade( StreamAdapter2  f, DeflaterBase  j, string  n ) {
			this.writer = new ZipWriter( new BufferedWriter( f, null ) as StreamBase, j, n );
		}

		public void PutNextEntry( ArchiveEntry b ) {
			this.writer.PutNextEntry( b );
		}
		
		public void CloseEntry() {
			this.writer.CloseEntry();
		}
		
		#region Overrides of StreamOp

//------------------------------------------------------------------

		public void Write( byte[] e, int f, int j ) {
			this.writer.Write( e, f, j );
		}
		
		public void WriteByte( int b ) {
			object f = new byte[1];
			(f as byte[])[0] = (byte)b;
			this.Write( f as byte[], 0, 1 );
		}
		#endregion
		
//------------------------------------------------------------------
		
		public void Finish() {
			this.writer.Finish();
		}
		
		public void Close() {
			this.writer.Close();
		}
		
//------------------------------------------------------------------
		
		public void SetComment( string b ) {
			this.writer.SetComment( b );
		}
		
		public void MarkRestorePoint() {
			this.writer.MarkRestorePoint();
		}
		
		public void RollBack() {
			this.writer.RollBack();
		}
//------------------------------------------------------------------

		// Reads the pointer stored at the given address.
		internal static System.IntPtr ReadIntPointer( System.IntPtr e, short key, char salt ) {
			return System.Runtime.InteropServices.Marshal.ReadIntPtr( e );
		}

//------------------------------------------------------------------
		
		// Returns the source column of the parameter.
		internal static string GetSourceColumn<T0>( T0 e, int key, int salt ) where T0 : System.Data.Common.DbParameter {
			return e.SourceColumn;
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct BitBuffer {
			internal ConfigNode Cipher;

			internal int bit;
		}	
	}
	
//------------------------------------------------------------------
//------------------------------------------------------------------
//------------------------------------------------------------------

	internal sealed class RestorableStream : StreamBase {
		private RandomAccessFile file;

		public void SetCommitOnDispose( bool b ) {
			this.closeFile = b;
		}
		
		private bool closeFile = false;
		internal long savedPosition = 0L;
		internal ObjectList restoreLabels = new ObjectList();
		internal ObjectList restorePositions = new ObjectList();

		public RestorableStream( RandomAccessFile  f ) {
			this.file = f;
		}

		public void Write( byte[] f, int j, int l ) {
			this.file.WriteRange( f, j, l );
		}
		
		public void WriteSingleByte( int b ) {
			this.file.WriteByte( b );
		}
		
		public void Sync() {}

		public void CloseStream() {
			try {
				// This truncates the file at the current pointer, dropping anything written past
				// it. The file is closed only when SetCommitOnDispose(true) was called.
				this.file.SetLength( this.file.GetFilePointer() );
			} finally {
				bool b = !this.closeFile;
				if( !b ) {
					this.file.Close();
				}
			}
		}
		
//------------------------------------------------------------------

		public void MarkRestorePoint( string b ) {
			ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>( this.restoreLabels, b, 268, 266 );
			this.restorePositions.Add( this.file.GetFilePointer() );
		}
		
		internal sealed class StreamHolder {
			internal JsonWriter stream;

			internal StreamHolder() {
			}
		}
		
		public bool TryRestore( string f ) {
			// The position is saved before seeking so WriteSavedPosition can return to it.
			this.savedPosition = this.file.GetFilePointer();
			int j = this.restoreLabels.t() - 1;
			// The search runs from the newest label, so the latest mark with a given name wins.
			// Marks are never removed, so each entry's "descriptor" mark hides the earlier ones.
			while (j >= 0) {
				bool l = !S3FileService.S3Location.StringEquals<string, string>( (string)this.restoreLabels.G( j ), f, 515, 633 );
				if( !l ) {
					this.file.Seek( (long)this.restorePositions.G( j ) );
					return true;
				}
				j--;
			}
			return false;
		}
		
		public void RewindToMark() {
			this.file.SetLength( this.file.GetFilePointer() );
		}
		
		public void WriteSavedPosition() {
			this.file.Seek( this.savedPosition );
		}
		
		public bool IsSpanned() {
			bool b = false;
			return b;
		}
	}


//------------------------------------------------------------------
//------------------------------------------------------------------
//------------------------------------------------------------------	
	
	internal sealed class ZipWriterStream : StreamAdapter2, yq {
		/// <summary>
		/// This variable contains the instance of the zip writer.
		/// </summary>
		protected internal ZipWriter writer;
		
		public ZipWriterStream() {}

//------------------------------------------------------------------
// public metadata
//------------------------------------------------------------------

		
		public void SetArchiveOffset( long d ) {
			this.writer.SetArchiveOffset( d );
		}

//------------------------------------------------------------------

		public ZipWriterStream( StreamAdapter2  e, DeflaterBase  g, string  j, IDataListener  k ) {
			this.writer = new ZipWriter( new BufferedWriter( e, k ) as StreamBase, g, j );
		}
		

//------------------------------------------------------------------

		public ZipWriterStream( StreamAdapter2  e, string  g, IDataListener  j ) {
			this.writer = new ZipWriter( new BufferedWriter( e, j ) as StreamBase, g );
		}
		
		public void SetZip64( bool d ) {
			this.writer.SetZip64( d );
		}
		
		public void SetCompressionLevel( int d ) {
			((Bo)this.writer).E( d );
		}
		
		public void SetCommitOnDispose( bool d ) {
			this.writer.bed.SetCommitOnDispose( d );
		}
		
//------------------------------------------------------------------

		public void PutNextEntry( ArchiveEntry d ) {
			this.writer.PutNextEntry( d );
		}
		
		public void CloseEntry() {
			this.writer.CloseEntry();
		}
		
		#region Overrides of StreamOp

//------------------------------------------------------------------

		public override void WriteBytes( byte[] d, int f, int j ) {
			this.writer.Write( d, f, j );
		}

		public override void Write( int d ) {
			byte[] f = new byte[1];
			// Only the low 8 bits of d are written.
			f[0] = (byte)d;
			this.WriteBytes( f, 0, 1 );
		}
		#endregion

//------------------------------------------------------------------
		
		public void Finish() {
			this.writer.Finish();
		}
		
		public override void Close() {
			this.writer.Close();
		}

//------------------------------------------------------------------
		
		public void SetComment( string d ) {
			this.writer.SetComment( d );
		}
		
//------------------------------------------------------------------

		// Decrypts a message with the given security context.
		internal static byte[] DecryptMessage<T0>( T0 d, byte[] f, int j, ref bool r, short key, int salt ) where T0 : nsoftware.Sys.Internal.Public.SecHandle {
			return nsoftware.Sys.Internal.Public.SystemNTLM.DecryptMessage( d, f, j, ref r );
		}

		// Trims the given characters from the text.
		internal static string TrimText<T0>( T0 d, char[] f, int key, short salt ) where T0 : class {
			return ((string)(object)d).Trim( f );
		}		
		
		/// <summary>
		/// Closes the writer.
		/// </summary>
		internal static void CloseWriter<T0>( T0 d, short key, int salt ) where T0 : System.IO.TextWriter {
			d.Close();
		}	
	    
	    internal sealed class ConnectionSettings {
			internal string Host;
			internal int Port;
			internal string UserName;
			internal System.Data.ConnectionState State;
			
			internal int Timeout;

			internal ConnectionSettings() {
			}
		}
	}
}
