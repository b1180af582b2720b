/*
 * Gives ISlotWriter implementations a shared base where every callback is an empty virtual method,
 * so a derived writer overrides only the notifications it handles and the rest do nothing; since
 * no base body reads its arguments, overrides need not call base.
 */
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Windows.Forms;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Services;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting;
using System.Management;
using System.Data.SqlTypes;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel.Design;
using System.Security.Cryptography;
using System.CodeDom.Compiler;
using System.Resources;
using MelmeTro;
namespace QuadeRix
{
	///<summary>
	/// Slot writer whose members do nothing unless overridden.
	///</summary>
	internal abstract class SlotWriterBase :ISlotWriter
	{
		public virtual void OnMessage(string text, int number, string value)
		{
		}

		public virtual void OnCount(int number)
		{
		}

		public virtual void OnValue(int number, string text)
		{
		}

		public virtual void OnLabel(int number, string text)
		{
		}

		/// <summary>
		/// Neither array is read or checked here, so null or mismatched arrays reach an override
		/// unchanged.
		/// </summary>
		public virtual void OnFlags(byte[] data, string first, string second, string third, bool[] flags)
		{
		}

		public virtual void OnText(string text)
		{
		}

		public virtual void OnIndex(int number)
		{
		}

		/// <summary>
		/// No range check happens at this level.
		/// </summary>
		public virtual void OnRange(int number, long position, int count)
		{
		}
	}
	
}
