using System;
using MelmeTro;
using MelmeTro.src;
using MelmeTro.BeldeVio;


namespace MelmeTro.AppOps
{
    /// <summary>
    /// Creates one API user with a generated auth token and echoes the stored values back as a
    /// single output item.
    /// </summary>
    public class CreateUser : RSBOperation
    {
        public void Exec( RSBContext cx )
        { 
           // CheckInput either throws or returns false, so this early return never fires; a
           // missing or duplicate user is reported by exception.
           if(this.CheckInput(cx))
               return;

            try
            {
                QuadeRix.AppUser appUser = new QuadeRix.AppUser();

                // The generated token comes from the language service's "randomtext" formatter
                // with a length argument of 20.
                object New_user = ((RSBLanguageService)cx.GetService("language.service"))
                            .Format("randomtext", new string[]{""}, new string[]{ "20" });
                
                appUser.SetUser(cx.GetInput("user"));
                appUser.SetAuthToken(New_user as string);
                // A missing or unparsable "active" input defaults to true.
                appUser.SetActive(QuadeRix.FileUtils.ParseBool(cx.GetInput("active"), true));
                appUser.SetMethod(GetPriviledges(cx));
                // A missing or unparsable limit becomes -1, and the same value is echoed back in
                // the output.
                appUser.SetMaxRequest(QuadeRix.FileUtils.ParseIntOrDefault(cx.GetInput("maxrequest"), -1));
                appUser.SetMaxConcurrent(QuadeRix.FileUtils.ParseIntOrDefault(cx.GetInput("maxconcurrent"), -1));
              
                // The user is inserted only after every field is set, so a failure in any setter
                // leaves nothing stored.
                QuadeRix.AppUser.Insert(cx, appUser);

                cx.SetOutput("user", appUser.GetUser());
                cx.SetOutput("method", appUser.GetMethod());
                cx.SetOutput("authtoken", appUser.GetAuthToken());
                cx.SetOutput("active", QuadeRix.FileUtils.BoolToString(appUser.IsActive()));
                cx.SetOutput("maxrequest", QuadeRix.FileUtils.IntToString(appUser.GetMaxRequest()));
                cx.SetOutput("maxconcurrent", QuadeRix.FileUtils.IntToString(appUser.GetMaxConcurrent()));
                cx.PushItem();

            }
            catch ( Exception e)
            {
                // Every failure, including a failed insert, is rethrown as an RSBException tagged
                // "CreateUser".
                throw new RSBException("CreateUser", QuadeRix.ProtocolException.GetMessage(e));
            }
        }

        private bool CheckInput(RSBContext cx)
        {
            string user = cx.GetInput("user") as string;
            if (QuadeRix.FileUtils.IsNullOrEmpty(user))
            {
                throw new RSBException("CreateUser", "Username can't be null or empty.");
            }

            // The lookup result is tested by type, so any non-AppUser result, null included,
            // counts as "not found".
            var obj = QuadeRix.AppUser.FindByUsername(cx, user);
            if (obj is QuadeRix.AppUser)
            {
                throw new RSBException("CreateUser", "The user \"" + ((QuadeRix.AppUser)obj).GetUser() + "\" already exist.");
            }

            return false;
        }

        /// <summary>
        /// Joins the privilege inputs with commas and echoes each one as an indexed output, for
        /// example GET, POST gives "GET,POST".
        /// </summary>
        private string GetPriviledges(RSBContext cx)
        {
            string method_str = "";
            string sep = "";

            for (int n = 0; n < cx.GetInputCount("privileges"); n++)
            {
                
                object method = cx.GetInput("privileges", n);
                cx.SetOutput("privileges", method as string, n);

                // "*" stops the loop and replaces everything gathered so far, so GET, *, POST
                // yields "*" and POST is never echoed.
                if (method as string == "*")
                {
                    method_str = "*";
                    break;
                }

                method_str += sep + method;
                sep = ",";
            }

            // With no privilege inputs this returns an empty string, not the GET default named in
            // Info.
            return method_str as string;
        }

        public string Info()
        {
            string info = "<rsb:info desc='Creates the users.'>" +
                                "<input name='user' description='The user identifier.' required='true'/>" +
                                "<input name='privileges#' description='The HTTP methods that are allowed for this user.' default='GET'/>" +
                                "<input name='active' description='The user active state.' default='True'/>" +
                                "<input name='maxrequest' description='The Max request that are allowed for this user.' />" +
                                "<input name='maxconcurrent' description='The Max concurrent that are allowed for this user.' />" +
                                "</rsb:info>";

            return info;
        }

    }

}
