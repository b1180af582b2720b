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
    }
}
