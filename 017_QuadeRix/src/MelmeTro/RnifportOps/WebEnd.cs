using QuadeRix;

namespace MelmeTro.RnifportOps
{
    public class WebEnd : RSBOperation
    {
        internal sealed class EndState {
            internal MelmeTro.RSBEngine Engine;
            internal bool IsActive;
            internal System.EventHandler<QuadeRix.ItemEventArgs> LoadedHandler;
            internal System.Web.UI.ITemplate Template;
        }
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
