namespace QuadeRix
{
    /// <summary>
    /// Empty default handlers; derived sinks override only the stream events they consume.
    /// </summary>
    internal abstract class ReceiverSinkBase : IEventStreamSink
    {
        protected ReceiverSinkBase()
        {
        }

        public virtual void OnSegment(string a, int b, string c)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnValue(int a, string b)
        {
        }

        public virtual void OnPair(string a, string b)
        {
        }

        public virtual void OnIndexed(int a, string b)
        {
        }

        public virtual void OnNamed(string a, string b)
        {
        }

        public virtual void OnBlock(byte[] a, string b, string c, string d, bool[] f)
        {
        }

        public virtual void OnText(string a)
        {
        }

        public virtual void OnEnd()
        {
        }

        public virtual void OnLength(long a)
        {
        }
    }
}
