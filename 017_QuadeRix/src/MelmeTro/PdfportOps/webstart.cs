/*
 * Two lifecycle operations whose Exec bodies are empty, so calling them does nothing; each Info
 * returns a fixed rsb:info fragment saying when the web application invokes it.
 */
namespace MelmeTro.PdfportOps
{
    public class WebEnd : RSBOperation
    {
        public void Exec(RSBContext context)
        {
        }


        public string Info()
        {
            return "<rsb:info desc='Called when the Web application is ended.'></rsb:info>";
        }
    }
}

namespace MelmeTro.PdfportOps
{
    public class WebStart : RSBOperation
    {
        public void Exec(RSBContext context)
        {
        }

        public string Info()
        {
            return "<rsb:info desc='Called when the Web application is started.'></rsb:info>";
        }
        internal static string GetPhoneNumber<T0>(T0 parameters, int key, char seed) where T0 : nsoftware.Sys.Internal.Public.StructBase { return ((nsoftware.Sys.Internal.Public.RASDIALPARAMS)(object)parameters).szPhoneNumber; }
    }
}
