/*
 * Reads from Input and copies every byte or block it returns into Output, so Output ends up
 * holding exactly what was read. Flush ends the tee: it may flush Input, then closes and flushes
 * Output.
 */
using System;
using System.Resources;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using nsoftware.Sys.Internal.Public;
using System.IO;
using System.Collections.Specialized;
using System.Web;

namespace SFTPConnector10U
{
		internal sealed class TeeStream : ChainedStream
		{
			public TeeStream(ChainedStream input, ChainedStream output)
			{
				this.Output = null;
				this.Input = null;
				// By default Flush also flushes Input.
				this.CloseTarget = true;
				this.Input = input;
				this.Output = output;
			}

			public TeeStream(ChainedStream input, ChainedStream output, bool closeInput)
			{
				this.Output = null;
				this.Input = null;
				this.CloseTarget = true;
				this.Input = input;
				this.Output = output;
				this.CloseTarget = closeInput;
			}

			public override int GetSize()
			{
				int result = this.Input.GetSize();
				return result;
			}

			public override int ReadByte()
			{
				int num = this.Input.ReadByte();
				// At end of data (-1) nothing is copied. Otherwise Output.Write keeps only the low
				// byte of the value.
				if (num != -1)
				{
					this.Output.Write(num);
				}
				int result = num;
				return result;
			}

			public override int ReadBlock(byte[] buffer, int offset, int count)
			{
				count = this.Input.ReadBlock(buffer, offset, count);
				// The base ReadBlock returns -1 at the end, so this test skips the copy both then
				// and when zero bytes are read.
				if (count > 0)
				{
					this.Output.WriteBlock(buffer, offset, count);
				}
				int result = count;
				return result;
			}

			public override void Flush()
			{
				// A nested TeeStream is always flushed so its own copy is completed. IOExceptions
				// are ignored so Output still gets closed.
				if (this.CloseTarget || this.Input is TeeStream)
				{
					try
					{
						this.Input.Flush();
					}
					catch (System.IO.IOException)
					{
					}
				}
				try
				{
					// Output is closed and then flushed, and failures from either step are
					// ignored.
					this.Output.Close();
				}
				catch (System.IO.IOException)
				{
				}
				catch (System.ObjectDisposedException)
				{
				}
				try
				{
					this.Output.Flush();
				}
				catch (System.IO.IOException)
				{
				}
			}

			internal static NameObjectCollectionBase.KeysCollection GetKeys<T0>(T0 collection, short key1, short key2) where T0 : NameObjectCollectionBase
			{
				return collection.Keys;
			}
		}
}
