/*
 * Event data carrying one string Value, plus two static helpers for Web Forms pages and text
 * checks.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;

namespace shared30E
{
	internal sealed class ValueEventArgs : EventArgs
	{
		public string Value
		{
			get
			{
				return (m_UserName);
			}
			set
			{
				m_UserName = value;
			}
		}
		private System.String m_UserName = null;

		public ValueEventArgs(string username)
		{
			this.Value = username;
		}

		#region Additional Members
		#region Native Methods
	    internal static string GetPostBackReference<TPage, TMessage, TControl>(TPage pageObj, TControl control, TMessage message, short key1, short key2)
	        where TPage : System.Web.UI.Page
	        where TMessage : class
	        where TControl : System.Web.UI.Control
	    {
			// The message is cast through object to string, so a TMessage other than string throws
			// InvalidCastException.
			return pageObj.GetPostBackEventReference(control, (string)(object)message);        
	    }
		#endregion
        #region Text Helpers
        internal static bool IsEmptyOrMissing<T>(T value, int key1, int key2) where T : class
        {
            // The branch depends only on key1 XOR key2. For 70 and 10 the XOR is 76, so case 0
            // tests for null or empty. An XOR of 77 tests whether the value names an existing
            // directory, and any other result returns false.
            switch ((key1 ^ key2) - 76)
            {
                case 0:
                    return String.IsNullOrEmpty((string)(object)value);
                case 1:
                    return System.IO.Directory.Exists((string)(object)value);
                default:
                    return false;
            }
        }
		#endregion
		#endregion
	}
}
