/*
 * Runs license validation when constructed and reports the first slot of Positions as the status.
 */
using System;

namespace AS2Connector34y
{

	public class PartnerStatus : FeedItemCallback
	{
        private string[] licenseMessages;
        private PartnerConfigOperation2.ContextHolder contextHolder;

        public PartnerStatus(MelmeTro.RSBContext context) : base(context)
        {
            this.contextHolder = new PartnerConfigOperation2.ContextHolder();
            this.licenseMessages = new string[1];
            this.Positions = new int[1];
            this.contextHolder.Context = null;
            this.contextHolder.Context = context;
            this.Positions[0] = 0;
            try
            {
                // Failures are swallowed, so Positions[0] keeps 0 unless the validator sets it
                // first.
                LicenseValidator.ValidateLicense(context, this.licenseMessages, this.Positions);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns 0 when validation wrote nothing.
        /// </summary>
        public int GetStatus()
        {
            int result = this.Positions[0];
            return result;
        }
    }
}
