/*
 * Supplies an abstract IValueSink base whose handlers do nothing, so a subclass overrides only the
 * callbacks it needs.
 */
namespace QuadeRix
{
    internal abstract class NtlmAuthenticatorBase : QuadeRix.IValueSink
    {
        public virtual void OnAuthPrompt(string connection, int code, string description)
        {

        }

        public virtual void OnRequest(int code, string text)
        {

        }

        public virtual void OnResponseReceived(int code, string text)
        {

        }

        protected NtlmAuthenticatorBase()
        {
        }
    }
}
