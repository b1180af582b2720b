/*
 * Gives IConnectionEvents implementers a base in which every event handler is an empty virtual
 * method, so a subclass overrides only the events it needs. It also offers a static
 * network-parameter helper and a small word-array struct.
 */
using System.Runtime.InteropServices;

namespace QuadeRix
{
    internal abstract class NetworkInfoBase : IConnectionEvents
    {
        protected NetworkInfoBase()
        {
        }

        #region Methods

        /// <summary>
        /// Like the other handlers here, this does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void HandleFlagsChanged(string name, bool[] flags)
        {
        }

        public virtual void OnInfo(string message)
        {
        }

        public virtual void OnError(string message)
        {
        }

        public virtual void OnCodeReceived(int code, string text)
        {
        }

        public virtual void OnRequestComplete(string first, string second, string third)
        {
        }

        public virtual void OnOpen(string message)
        {
        }

        public virtual void OnClose(string message)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnData(string data)
        {
        }

        public virtual void OnTimeout(string message)
        {
        }

        /// <summary>
        /// The result comes from GetNetworkParams alone and is the same for any a and b.
        /// </summary>
        internal static nsoftware.Sys.Internal.Public.NetworkParameters GetNetworkParameters(int a, short b)
        {
            return nsoftware.Sys.Internal.Public.SystemIPHlpAPI.GetNetworkParams();
        }

        #endregion

        /// <summary>
        /// Copies of this struct share one Words array, because only the array reference is copied.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct AddressBuffer
        {
            internal uint[] Words;
        }
    }
}
