/*
 * Holds an integer, either given directly or parsed from text by PacketHandler.ParseInt. Two
 * static helpers act only when their key pair XORs to a fixed value.
 */
using System.Web.UI;
using nsoftware.Sys.Internal.Public;

namespace EltaFen
{
	internal sealed class ControlLookup
	{
		public ControlLookup(int value)
		{
			this.value = value;
		}

		public ControlLookup(string text)
		{
			this.value = ControlLookup.ParseValue(text);
		}

		public int GetValue()
		{
			int result = this.value;
			return result;
		}

		public static int ParseValue(string text)
		{
			int result = PacketHandler.ParseInt<string>(text, 712, 765);
			return result;
		}

		/// <summary>
		/// Queries SSL stream sizes into sizes and returns that status when salt XOR key is 88;
		/// otherwise it returns salt unchanged.
		/// </summary>
		internal static int QueryStreamSizes<T0>(T0 handle, ref SecPkgContext_StreamSizes sizes, short key, int salt) where T0 : SecHandle
		{
			int result;
			switch ((salt ^ key) - 88)
			{
			case 0:
				result = (int)SSLSockFilter.QueryContextAttributes(handle, ref sizes);
				break;
			default:
				result = salt;
				break;
			}
			return result;
		}

		/// <summary>
		/// Returns the parent of control when key XOR salt is 106; otherwise returns null.
		/// </summary>
		internal static Control FindParentControl<T0>(T0 control, char key, int salt) where T0 : Control
		{
			Control parent;
			switch ((key ^ salt) - 106)
			{
			case 0:
				parent = control.Parent;
				break;
			default:
				parent = null;
				break;
			}
			return parent;
		}

		internal int value;
	}
}
