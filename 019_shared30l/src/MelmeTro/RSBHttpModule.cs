/*
 * An HTTP module whose Init and Dispose are both empty, hooking no events.
 */
using System.Web;

namespace MelmeTro
{
    public class RSBHttpModule : IHttpModule
    {
        public void Dispose()
        {
            // nothing here
        }

        public void Init(HttpApplication context)
        {
        }
    }
}
