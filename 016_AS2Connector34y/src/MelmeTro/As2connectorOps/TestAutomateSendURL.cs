/*
 * Runs the license routine, then tests a given url with the automation certificate from the local
 * settings feed. Any failure is rethrown as a TaskException. An empty url skips the test and still
 * pushes an item.
 */
using System;
using MelmeTro;
using AS2Connector34y;

namespace MelmeTro.As2connectorOps
{
	public  class TestAutomateSendURL : RSBOperation
	{
		public String Info() {
			return "<rsb:info desc='Test automate send URL.'><ns prefix='fa' name='http://www.melmetro.com/ns?As2connectorOps/v2/'/><input name='url' desc='Automate send url.' required='true'/><input name='localsettingsfeed' desc='Local settings feed.' /></rsb:info>";
		}

		public void Exec(RSBContext ctx) {
			MelmeTro.PortOps.GetLicenseInfo.Run(ctx);

			string url = ctx.GetInput("url");
			if (!SFTPConnector10U.StringHelper.IsEmpty(url)) {
				try {
					SFTPConnector10U.LocalSettingsFeed settings = new SFTPConnector10U.LocalSettingsFeed(ctx);
					SFTPConnector10U.LocalizationLookup.TestSendUrl(url, settings.AutomationCert());
				}
				catch (Exception thr) {
					throw new TaskException(thr);
				}
			}

			ctx.PushItem();
		}
	}
}
