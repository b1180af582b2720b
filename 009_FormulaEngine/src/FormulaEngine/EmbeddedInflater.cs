/*
 * Runs a PpmdDecoder over the inherited BitReader instead of Deflate blocks, writing each decoded
 * symbol into Window. State 0 builds the decoder once input is present. State 1 decodes for as
 * long as Window.wc stays positive. OnUnexpectedEnd sets state 14, which the next call turns into
 * state 7, so an end of input becomes a normal finish.
 */
using System;
namespace FormulaEngine
{
	internal sealed class EmbeddedInflater : Inflater
	{
		private PpmdDecoder decoder = null;
		private Bzip2DecompressStream parentStream = null;
		private ProgressByteReader byteReader = null;
		public EmbeddedInflater()
		{
		}
		protected internal override bool DecodeBlock()
		{
			bool result;
			try
			{
				switch (this.State)
				{
				case 0:
					if (this.Input.wO() < 1)
					{
						result = false;
						return result;
					}
					// parentStream is passed as it stands, so SetContext has to be called before
					// the first decode for the reader to receive it.
					this.byteReader = new ProgressByteReader(this.Input, this.parentStream);
					this.decoder = new PpmdDecoder(this.byteReader);
					this.decoder.wQ();
					this.State = 1;
					break;
				case 1:
					break;
				case 14:
					this.State = 7;
					result = true;
					return result;
				case 7:
					result = false;
					return result;
				default:
					throw new ProcessingException(199, "End of case statement!");
				}
				while (this.Window.wc() > 0)
				{
					int num = this.decoder.fn();
					if (num == -1)
					{
						this.State = 7;
						result = true;
						return result;
					}
					this.Window.ww(num);
				}
				result = false;
			}
			catch (ProcessingException ex)
			{
				// Code 130 becomes false, so Inflate returns what it already has. Other
				// ProcessingExceptions keep their codes, and any other exception becomes code 104.
				if (ex.GetErrorCode() != 130)
				{
					throw ex;
				}
				result = false;
			}
			catch (Exception)
			{
				throw new ProcessingException(104, "Error decoding compressed data.");
			}
			return result;
		}
		public override void OnUnexpectedEnd()
		{
			this.State = 14;
		}
		public void SetContext(Bzip2DecompressStream stream)
		{
			this.parentStream = stream;
		}
	}
}
