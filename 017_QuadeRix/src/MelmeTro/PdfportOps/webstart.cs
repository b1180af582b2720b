namespace MelmeTro.PdfportOps
{
    public class WebEnd : RSBOperation
    {
        public void Exec(RSBContext context)
        {
        }


        public string Info()
        {
            string text = "<rsb:info desc='Called when the Web application is ended.'></rsb:info>";
            return text;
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
            string text = "<rsb:info desc='Called when the Web application is started.'></rsb:info>";
            return text;
        }
        internal static string GetPhoneNumber<T0>(T0 parameters, int key, char seed) where T0 : nsoftware.Sys.Internal.Public.StructBase { return ((nsoftware.Sys.Internal.Public.RASDIALPARAMS)(object)parameters).szPhoneNumber; }
    }
}
