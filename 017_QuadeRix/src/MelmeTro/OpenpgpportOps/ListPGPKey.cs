using System;
using MelmeTro;
using MelmeTro.BeldeVio;
using QuadeRix;

namespace MelmeTro.OpenpgpportOps {
//===================================================================================
public class ListPGPKey: RSBOperation, IRemoteCommands {
   private RSBContext context;

   public string Info() {
      return "<rsb:info title='List PGP Keys' desc='Lists the keys in the keyring of an OpenPGP port.'>" +
         "  <input name='portid'        desc='The id of the port.' required='true' />" +
         "  <output name='userid'       desc='The user id of the key.' />" +
         "  <output name='keyid'        desc='The id of the key.' />" +
         "  <output name='hassecretkey' desc='Whether the key holds a secret key.' />" +
         "</rsb:info>";
   }

   public void Exec(RSBContext ctx) {
      PgpSettings port = (PgpSettings)Port2.GetPort(DbHelper.ReadDataPath(ctx), ctx.GetInput("portid"));
      this.context = ctx;
      // The keyring reports each key it lists through uu, which pushes one item a key.
      PgpKeyCommands keys = new PgpKeyCommands(this, this);
      keys.OpenKeyring(port.HomeDirectory());
      keys.ListKeys();
   }

   public void uu(string userId, string keyId, string fingerprint, bool hasSecretKey, string algorithm, int keyLength) {
      context.SetOutput("userid", userId);
      context.SetOutput("keyid", keyId);
      context.SetOutput("hassecretkey", hasSecretKey ? "True" : "False");
      context.PushItem();
   }

   public void NY(int value, string value2) { }
   public void C(string BaseUrl, string ClientId, string ClientSecret, string RedirectUri, string ResponseType, string OAuthResource, int Verbosity, int AuthMode) { }
   public void Yp(string value, string cType, string[] cParams) { }
   public void s(string authToken, string authSecret, string apiKey, int option, int mode, string clientId, string clientSecret, string batchsize, bool verbose) { }
   public void Md(string value) { }

   /// <summary>The count of a session's values; the last two arguments are not used.</summary>
   internal static int q<T0>(T0 session, int key1, int key2) where T0 : class {
      return ((System.Web.SessionState.HttpSessionState)(object)session).Count;
   }

   /// <summary>A web request, which the Azure blob requests keep their state in.</summary>
   internal sealed class ListClosure {
      internal System.Net.HttpWebRequest WebRequest;
   }
}
//===================================================================================
}
