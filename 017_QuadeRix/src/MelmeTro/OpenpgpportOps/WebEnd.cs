using System.Security.Cryptography;
using QuadeRix;
using MelmeTro;
using MelmeTro.BeldeVio;
using MelmeTro.PortOps;

namespace MelmeTro.OpenpgpportOps {
//===================================================================================
public class WebEnd: RSBOperation {
   public string Info() {
      return "<rsb:info desc='Called when the Web application is ended.'></rsb:info>";
   }
   public void Exec(RSBContext context) {
   }	
	

	/// <summary>The keys select the operation: 124 (their exclusive or) compares the two texts; else the last index of the second in the first.</summary>
	internal static int LastIndexOfValue<T0, T1>(T0 text, T1 value, int key1, int key2) where T0 : class where T1 : class
	{
		if ((key1 ^ key2) == 124)
		{
			return string.Compare((string)(object)text, (string)(object)value);
		}
		return ((string)(object)text).LastIndexOf((string)(object)value);
	}
}

//===================================================================================
}
