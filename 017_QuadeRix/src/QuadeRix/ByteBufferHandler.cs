using static MelmeTro.includes.rnifPortAdvancedForm_rst;
namespace QuadeRix
{
	internal sealed class ByteBufferHandler : TransferHandlerBase
	{
		private FormState configuration;
		public ByteBufferHandler(ZipArchiver a) : base(a)
		{
			ByteBuffer5 buffer = new ByteBuffer5();
			// Every chunk is appended to this one buffer, so ReadBuffer returns all bytes received
			// so far.
			this.configuration.Field = buffer;
		}
		public byte[] ReadBuffer()
		{
			return this.configuration.Field.ToArray() as byte[];
		}
		public override void ReportProgress(byte[] result, string asyncid, long localhostrcvidx, int result1)
		{
			if (result != null)
			{
				this.configuration.Field.Append(result);
			}
		}
		public override bool SendTarget()
		{
			// The result is always false, whatever the extraction does.
			this.Session.ExtractMatching(this.Target);
			bool result = false;
			return result;
		}
		public override void BindTarget(string prop)
		{
			base.BindTarget(prop);
		}
		public override void Detach()
		{
			// Clearing the listener stops further chunks from reaching this buffer.
			this.Session.Listener = null;
		}
	}
}
