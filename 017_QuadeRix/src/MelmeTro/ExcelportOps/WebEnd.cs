using QuadeRix;

namespace MelmeTro.ExcelportOps
{
    public class WebEnd : RSBOperation
    {
        public string Info()
        {
            return "<rsb:info desc='Called when the Web application is ended.'>" +
                "</rsb:info>";
        }

        public void Exec(RSBContext context)
        {
        }
    }
}
