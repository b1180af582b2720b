using MelmeTro;

namespace MelmeTro.PortOps
{
	/// <summary>
	/// Restart a file for the specified port.
	/// </summary>
	/// <remarks></remarks>
	public class RestartFile : RSBOperation
	{
		/// <summary>
		/// Gets the info document.
		/// </summary>
		/// <returns></returns>
		public string Info()
		{
			return "<rsb:info desc='Restart a session to a partner'>" +
					"<input name='portid' desc='The id of the port.' required='true'/>" +
					"<input name='etag' desc='The etag.' required='true'/>" +
					"<input name='filename' desc='The restart file name.' required='true'/>" +
					"<output name='result' desc='The result of the process.' />" +
					"</rsb:info>";
		}

		/// <summary>
		/// Executes the specified context.
		/// </summary>
		/// <param name="context">The context.</param>
		public void Exec(RSBContext context)
		{
			GetLicenseInfo.RunWithEmptyBuffers(context);
			
			context.Call(QuadeRix.PathAndCryptoSupport.JoinPaths<string, string>(QuadeRix.TransferEventsBase.EncodeValue<string>(QuadeRix.Port2.GetPortTypeOf(QuadeRix.DbHelper.ReadDataPath(context), context.GetInput("portid")), '£', 184), "portRestartFile", 960, 999));
		}
	}
}
