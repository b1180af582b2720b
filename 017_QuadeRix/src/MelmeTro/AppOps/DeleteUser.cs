using MelmeTro;
using MelmeTro.src;
using MelmeTro.BeldeVio;
using QuadeRix;


namespace MelmeTro.AppOps
{
    public class DeleteUser : RSBOperation
    {
        /// <summary>
        /// Deletion is keyed on the user name alone; no other field of the new AppUser is set.
        /// </summary>
        public void Exec( RSBContext cx )
        {
            

            object user = new AppUser();
            ((AppUser)user).SetUser(cx.GetInput("user"));
            AppUser.Delete(cx, user as AppUser);

        }


        public string Info()
        {
            string info = "<rsb:info desc='Deletes the users." +
                                              "'><input name='user' description='The user identifier." +
                                              "' required='true'/>" +
                                              "<input name='privileges#' description='The HTTP methods that are allowed for this user.' default='GET'/>" +
                                              "</rsb:info>";

            return info;
        }
    }

}
