/*
 * Serves transaction logs through get and delete operations. The constructor registers the
 * operation's schema, its allowed methods and an admin-group restriction. Exec first refuses
 * requests whose referer is missing or not from the request's host, answering with status 403.
 * Otherwise it sets X-Frame-Options, builds a "get" page and a "delete" page that each call a
 * named port operation, and applies both to the context in that order.
 */
using System;
using MelmeTro;
using QuadeRix;
using nsoftware.Sys;
namespace MelmeTro.api
{
	internal sealed class transactions_rsd : HelpPageBase, IKeywordResolver
	{
		public transactions_rsd()
			: base(null, null, null, "*")
		{
			OperationInfo __defInfo = new OperationInfo("transactions.rsd");
			__defInfo.SetDefaultValidate(true);
			// The schema marks Id as the key, types FileSize as int and Timestamp as datetime, and
			// limits Direction to Send or Receive; no attribute is required.
			__defInfo.Connect((string)("<rsb:info title=\"Transactions\" description=\"Retrieves the transaction logs of the application.\" treatas=\"list\" >\n<attr name=\"Id\" description=\"The id of the logs.\" xs:type=\"string\" key=\"true\" required=\"False\" />\n<attr name=\"PortId\" description=\"The id of the port.\" xs:type=\"string\" required=\"False\" />\n<attr name=\"MessageId\" description=\"The message Id.\" xs:type=\"string\" required=\"False\" />\n<attr name=\"Direction\" description=\"The direction of the file transaction.\" xs:type=\"string\" values=\"Send,Receive\" required=\"False\" />\n<attr name=\"Status\" description=\"The status of the transaction.\" xs:type=\"string\" required=\"False\" />\n<attr name=\"Filename\" description=\"The name of the file being transferred.\" xs:type=\"string\" required=\"False\" />\n<attr name=\"FilePath\" description=\"The full path to the file that was sent or received.\" xs:type=\"string\" required=\"False\" />\n<attr name=\"FileSize\" description=\"The size of the file.\" xs:type=\"int\" required=\"False\" />\n<attr name=\"Timestamp\" description=\"The time that the file was sent or received.\" xs:type=\"datetime\" required=\"False\" />\n<attr name=\"ETag\" description=\"The ETag for the file being transferred. This is only available when using AS2 Restart.\" xs:type=\"string\" required=\"False\" />\n</rsb:info>"));
			// These two method names match the two child pages that Exec builds.
			__defInfo.SetMethods((string)("get, delete"));
			D(__defInfo);
			// The allowed groups are one comma-separated string: melmetro_admin and Administrators.
			RestrictKeyword __defAccount = new RestrictKeyword(0, "admin", "melmetro_admin,Administrators", null, true, b());
			S(__defAccount);
		}
		protected internal override void Exec(ScriptContext ctxi)
		{
			IFileAccessor __request = ContextFactory.CreateWrapper();
			// The referer check runs only when a wrapper exists and the format depth is at most 1;
			// a request whose headers are null skips it and continues.
			if ((__request != null) && (ctxi.Format.Validity.Depth() <= 1))
			{
				IFileInfoReader __headers = __request.CreateRequest();
				if (__headers != null)
				{
					string __referer = __headers.GetFormValue("referer");
					string __host = __headers.GetFormValue("host");
					// Execution continues only when the referer is non-empty and IsRefererFromHost
					// accepts it against the Host value; for example, an empty referer leads
					// straight to the 403 branch.
					if (!((!RsbUtilities.IsNullOrEmpty(__referer)) && RsbUtilities.IsRefererFromHost(__referer, __host)))
					{
						IDirectoryWriter __response = __request.CreateResponse();
						if (__response != null)
						{
							__response.SetStatusCode2(403);
						}
						// Returns even when no response object exists, so a refused request
						// produces no page output either way.
						return;
					}
				}
			}
			// Set the X-Frame-Options header
			IFileAccessor r = ContextFactory.CreateWrapper();
			if ((r != null) && (ctxi.Format.Validity.Depth() <= 1))
			{
				IDirectoryWriter o = r.CreateResponse();
				o.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			// The delegate calls portGetTransactionLogs with "_meta" on the context it is given.
			HelpPageBase get = new HelpPageBase("get", null, null, "*", delegate(ScriptContext ctx) {

				RSBCallKeyWord.Execute(new RSBCallKeyWord("portGetTransactionLogs", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null,I(),b(),null, null, null, null, null, null,true, null, null, null, null, null), ctx);
			}
			, null, null);
			// The child page receives the same b() and I() values that are passed into the call.
			get.v(b());
			get.L(I());
			HelpPageBase.ApplyContext(get, ctxi);
			HelpPageBase delete = new HelpPageBase("delete", null, null, "*", delegate(ScriptContext ctx) {

				RSBCallKeyWord.Execute(new RSBCallKeyWord("portDeleteTransactionLogs", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null,I(),b(),null, null, null, null, null, null,true, null, null, null, null, null), ctx);
			}
			, null, null);
			delete.v(b());
			delete.L(I());
			HelpPageBase.ApplyContext(delete, ctxi);
		}
		public HelpPageBase GetRootKeyWord()
		{
			HelpPageBase ret = this;
			return ret;
		}
		public void ExecRSB(ScriptContext ctxi)
		{
			HelpPageBase.ApplyContext(this, ctxi);
		}
	} //end transactions_rsd
}
