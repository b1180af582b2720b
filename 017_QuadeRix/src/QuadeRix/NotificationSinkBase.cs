namespace QuadeRix
{
    /// <summary>
    /// Empty base for metrics listeners. A derived class overrides only the callbacks it needs, and
    /// the rest do nothing.
    /// </summary>
    abstract class NotificationSinkBase : IPublicMetricsEvents
    {
        public virtual void OnNotice(string notice)
        {
        }



        public virtual void OnInfo(string info)
        {
        }



        public virtual void OnCode(int code, string text)
        {
        }



        public virtual void OnPair(string name, string value)
        {
        }



        /// <summary>
        /// The array arguments are passed through unchecked, and this base never reads them.
        /// </summary>
        public virtual void OnBlob(byte[] data, string name, string type, string detail, bool[] flags)
        {
        }



        public virtual void OnCancel(string reason)
        {
        }



        public virtual void OnEvent(string name, string value)
        {
        }



        public virtual void OnEnd(string text)
        {
        }
    }
}
