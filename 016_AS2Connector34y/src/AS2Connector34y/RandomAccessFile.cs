/*
 * Wraps one FileStream, kept in an IX.StreamHolder, behind a file API chosen by a mode string.
 * Read, ReadLine, Seek, SetLength, Write and Close all act on that stream. The parameterless
 * constructor opens nothing.
 */
using System;
using System.IO;

namespace AS2Connector34y
{
		internal sealed class RandomAccessFile
		{
			private IX.StreamHolder mFile = new IX.StreamHolder();

			internal RandomAccessFile()
			{

			}

			internal RandomAccessFile(SafeFile file, string mode)
			{
				Init(file.FullName(), mode);
			}

			internal RandomAccessFile(string file, string mode)
			{
				Init(file, mode);
			}
		

			/// <summary>
			/// "r" opens an existing file read-only and lets others read and write it. "w" uses
			/// File.OpenWrite, which does not truncate. "rw" opens or creates the file for both.
			/// Any other mode, and any access denial, ends in an IOException.
			/// </summary>
			private void Init(string aFile, string mode)
			{
				try
				{
					if (mode == "r")
					{
                        mFile.B = new FileStream(aFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					}
					else if (mode == "w")
					{
                        mFile.B = File.OpenWrite(aFile);
					}
					else if (mode == "rw")
					{
                        mFile.B = new FileStream(aFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
					}
					else
					{
						throw new System.IO.IOException("Invalid argument to RandomAccessFile constructor.");
					}
				}
				catch (UnauthorizedAccessException e)
				{
					throw new System.IO.IOException(e.Message);
				}
			}

			public void Close()
			{
				mFile.B.Close();
			}

			/// <summary>
			/// Maps the stream's 0 at end of file to -1, so 0 comes back only when 0 bytes are
			/// asked for.
			/// </summary>
			public int Read(byte[] data, int offset, int length)
			{
				if (length == 0)
					return 0;

				int bytesread = mFile.B.Read(data, offset, length);
				return (bytesread == 0) ? -1 : bytesread;
			}

			/// <summary>
			/// Reads up to LF, CR or CRLF and drops the terminator; "ab\r\ncd" gives "ab" and
			/// leaves the position at 'c'.
			/// </summary>
			public string ReadLine()
			{
                ByteBuffer x = new ByteBuffer();
				int i = -1;
				while (((i = mFile.B.ReadByte()) != -1))
				{	
					if (i == '\r')
					{
						i = mFile.B.ReadByte();
						if (i != '\n' && i != -1)
						{
							//Carriage-return + no line feed, so seek back
							mFile.B.Seek(mFile.B.Position - 1, SeekOrigin.Begin);
						}
						break;
					}
					else if (i == '\n')
					{
						break;
					}
                    x.AppendByte(unchecked((byte)i));
				}
                return CertificateCodec.BytesToString(x.ToArray());
			}

			public void Seek(long pos)
			{
                mFile.B.Seek(pos, System.IO.SeekOrigin.Begin);
			}

			/// <summary>
			/// A failing SetLength is ignored when the file already has the requested length.
			/// </summary>
			public void SetLength(long len) 
			{
				try
				{
                    mFile.B.SetLength(len);
				}
				catch (Exception e)
				{
					if (mFile.B.Length == len)
						return;
					else
						throw e;
				}
			}

			public void Write(byte[] data) 
			{
				Write(data, 0, data.Length);
			}

			public void Write(byte[] data, int offset, int length)
			{
				mFile.B.Write(data, offset, length);
			}

            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
			internal struct FileContext
			{
				internal HeaderEntry Context;
				internal System.Collections.Hashtable Attributes;
			}
		}
}
