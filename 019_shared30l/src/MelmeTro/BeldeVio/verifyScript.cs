/*
 * Checks the signature of a script. Exec takes the script text from the data input, or reads the
 * file input when data is absent. It parses the text and asks the parser to verify the signature
 * against the certificate input. Exceptions from verification do not propagate: they set the
 * result output to FAILURE, with the exception text as the reason. An exception from reading or
 * parsing still propagates. One item is pushed with result, reason and, on success, the other data
 * stored in the signature. GetHttpRequest simply returns context.Request.
 */
using System;
using System.Web;
using shared30l;
using MelmeTro.FeedOps.Union;
using System.Security.Cryptography;

namespace MelmeTro.BeldeVio
{
	public class VerifyScript: RSBOperation
	{
		internal String  Source = null;
		internal RSBContext Context = null;


		public string Info()
		{
            String info = RandomSource.JoinParts("<rsb:info desc='Verifies a digital signature of an RSBScript.' treatas='list'>", ScriptHelpers.RsbNamespaceDeclaration,
                "<input name=certificate desc='The file containing the certificate to be used for the verification.'/>" +
                "<input name=file desc='The filename of the script. If data is specified the filename is ignored.'/>" +
                "<input name=data desc='The data to be verified.'/>" +
                "<output name=other desc='Other data (like time stamp etc.) included in the signature.'/>" +
                "<output name=result desc='Returns SUCCESS if the signature could be matched or returns FAILURE.'/>" +
                "<output name=hash desc='The computed hash of the script.'/>" +
                "<output name=reason desc='The reason that caused the verification to fail. On success this attribute has no relevance and should be ignored.'/>" +
                "</rsb:info>", 519, 626);
            return info;
		}

		public void Exec(RSBContext ctx)
		{
            Context = ctx;
            // The result starts as SUCCESS with an empty reason; only the catch below changes
            // them.
            String result = "SUCCESS";
            String reason = "" ;
            String data     = ctx.GetInput("data");
			String file     = ctx.GetInput("file");
			String certificate     = ctx.GetInput("certificate");

			if(data==null && file==null)
				throw new RSBException("rsbVerifyScript", "Either data or file must be specified to verify a script.");

			if(data==null && file!=null)
				data = WebUtils.ReadFileText(ctx, file);

			ScriptParser parser = new ScriptParser(null);
			parser.Parse(null, null, data, null, null);	
			try
			{
				// other is set only when VerifySignature returns, so a failed check pushes an item
				// without it.
				String other = parser.VerifySignature(certificate, null);
				ctx.SetOutput("other", other);
			}
			catch(Exception e)
			{
                result     = "FAILURE";
                reason = ServiceException.DescribeException(e);
			}

            ctx.SetOutput("result", result);
            ctx.SetOutput("reason", reason);
			ctx.PushItem();
		}

		internal static HttpRequest GetHttpRequest(HttpContext context, int a, int b)
		{
			return context.Request;
		}
	}
}
