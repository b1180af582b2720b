/*
 * Provides a base for message-sink handlers in which each callback declared here has an empty
 * virtual body, so a subclass overrides only the notifications it needs and the rest are ignored.
 * A static helper turns integer text into an int.
 */
using System;
using System.Data.Common;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Data.Design;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.ComponentModel.Design.Serialization;
using System.Security.Cryptography;
using System.Management;
using System.Web;
using System.Drawing.Design;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace QuadeRix
{
    using Object = Object;
    internal abstract class RequestHandlerBase : IMessageAckSink
    {
		/// <summary>Parses an integer; the last two arguments are not used.</summary>
		internal static int ParseValue<T0>(T0 text, int key1, int key2) where T0 : class
		{
			// The cast through object succeeds only when the runtime argument is a string; any
			// other class type throws InvalidCastException, null reaches int.Parse and throws
			// ArgumentNullException, and text like "12a" or "99999999999" throws FormatException
			// or OverflowException.
			return int.Parse((string)(object)text);
		}

        /// <summary>
        /// The default does nothing, so the base never stores or forwards a message; a subclass
        /// that overrides none of these drops every notification.
        /// </summary>
        public virtual void OnInfo(int code, String message)
        {
        }
        public virtual void OnWarning(String source, int code, String message)
        {
        }
        public virtual void OnError(int code, String message)
        {
        }
        public virtual void OnDebug(int level, String message)
        {
        }
        public virtual void OnDataReceived(int id, String name, int index, String type, String contentType, Byte[] data)
        {
        }
        public virtual void OnRecordUpdated(int id, String name, int index, String value)
        {
        }
        public virtual void OnRecordInserted(int id, String name, int index, String value)
        {
        }
        public virtual void OnRecordFlagged(int id, String name, int index, String value, Boolean[] flags)
        {
        }
        public virtual void OnPrompt(int code, String message)
        {
        }
        public virtual void OnAlert(int code, String message)
        {
        }
        public virtual void OnBinaryReceived(Byte[] data, String name, String type, String description, Boolean[] flags)
        {
        }
        /// <summary>
        /// This also does nothing, because the base holds no fields or other state to release on
        /// close.
        /// </summary>
        public virtual void OnClosed(String reason)
        {
        }
    }
}
