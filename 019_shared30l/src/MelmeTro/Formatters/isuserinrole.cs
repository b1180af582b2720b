/*
 * Formatter that tells whether the current request's user belongs to the role given as its first
 * parameter. It returns Core's true or false strings.
 */
using System;

using System.Web;
using System.Security.Principal;

using MelmeTro.FeedOps;
using MelmeTro.Providers;

namespace MelmeTro.Formatters
{
  public class isuserinrole: SingleValueFormatter, RSBFormatter
  {
    public String Info() 
    {
      return "<rsb:info title='[rss:attr | isuserinrole([role])]' desc='Checks to see if the current user is in the specified role.'>" +
             Core.FHTMLNS +
             "<input name='role' desc='The role to check.' required='true' />" +
             "<output desc='The string true/false if the user is in the specified role.'/>" +
             "</rsb:info>";
    }

    public override String Format(String aval, String[] param)
    {
      // The attribute value is ignored. A call with no parameter makes param[0] throw, and the
      // base class rewraps that as an RSBException.
      return ZalroRex.GetContext().GetRequest().IsUserInRole(param[0]) ? Core.TRUE : Core.FALSE;
    }
  }
}
