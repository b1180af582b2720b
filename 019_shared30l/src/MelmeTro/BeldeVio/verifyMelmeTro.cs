/*
 * Runs a named operation as a check. Exec builds a request item stamped with the current time
 * under license:data. It calls the operation with this object as the callback, and FireItem
 * collects the license:signature attribute from the returned items. Exec then validates the time
 * stamp against that signature. Any failure along the way, including the validation, surfaces as
 * an RSBException tagged rsb:license.
 */
using System;
using shared30l;
using MelmeTro;

namespace MelmeTro.BeldeVio
{
	public class VerifyMelmeTro: RSBOperation,RSBCallback
	{
		internal String   OperationName = null;
		internal RSBContext Context = null;

		private String signature = "";

		public String Info()
		{
			String info = RandomSource.JoinParts("<rsb:info desc='Verifies if the call is made to an MelmeTro operation.'>", ScriptHelpers.RsbNamespaceDeclaration,
				"<input name=operation desc='The name of the operation to call for verification.' req='true'/>" +
				"</rsb:info>", 519, 626);
			return info;
		}


		#region RSBCallback Members

		/// <summary>
		/// ctx.Call invokes this for result items. A later item overwrites the signature from an
		/// earlier one, and if reading the attribute throws an RSBException the previous value is
		/// kept.
		/// </summary>
		public void FireItem(RSBItem item)
		{
			try
			{
				signature = item.GetAttr("license:signature");
			}
			catch(RSBException){}
		}

		internal static String GetLicenseData()
		{
			String data = "";
            data = ClockHelper.GetTime(514, 595).ToString();
			return data;
		}

		public void Exec(RSBContext ctx)
		{
			try
			{
				RSBItem RefItem = ctx.CreateItem();
				String  licenseData = GetLicenseData();
				RefItem.SetAttr("license:data", licenseData);
				
				RSBItem resultItem  = ctx.CreateItem();

				ctx.Call(ctx.GetInput("operation"), RefItem, this, resultItem);

                // This runs only after Call returns, so signature holds what FireItem last stored,
                // or the empty string if no item supplied one.
                LicenseValidator.ValidateLicense(licenseData, signature);
			}
			catch(Exception e)
			{
                throw new RSBException("rsb:license", ServiceException.DescribeException(e));
            }
        }
        #endregion
    }
}
