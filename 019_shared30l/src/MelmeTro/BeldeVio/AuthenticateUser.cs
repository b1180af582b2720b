/*
 * Checks the user name and password inputs and, when HttpProxySettings validates them, makes them
 * the user of the current HTTP context. Info declares both inputs as required. On a failed check
 * Exec throws an RSBException and leaves the current user unchanged.
 */
using System.CodeDom.Compiler;
using System.Web;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Windows;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Resources;
using System.Net;
using System.Web.UI;

using MelmeTro.FeedOps;

namespace MelmeTro.BeldeVio
{
  public class AuthenticateUser: RSBOperation
  {
    public string Info()
    {
      return "<rsb:info desc='This authenticates a given user in the request.'>" +
             BeldeVioCore.NS +
             "<input name='username' desc='The user name to authenticate.' required='true' />" +
             "<input name='password' desc='The user password to authenticate.' required='true' />" +
             "</rsb:info>";
    }

    public void Exec(RSBContext ctx)
    {
      if(new HttpProxySettings().ValidateUser(ctx.GetInput("username"), ctx.GetInput("password")))
      {
        HttpListenerBasicIdentity id = new HttpListenerBasicIdentity(ctx.GetInput("username"), ctx.GetInput("password"));
        // The roles array is null, so the new principal has no roles and any IsInRole check
        // against it returns false.
        HttpContext.Current.User = new GenericPrincipal(id,null);
      }
      else
        throw new RSBException("rsbAuthenticateUser","User credentials were not validated.");
    }
  }
}
