/*
 * Sets up a CipherProcessor for request messages, passing 8 to the base constructor and a key size
 * of 192, and nests RequestState, a plain holder of request fields.
 */
namespace QuadeRix
{
    internal sealed class RequestMessage
        : CipherProcessor
    {
        public RequestMessage(object src, object target)
            : base(src, target, 8)
        {
            this.KeySize(192);
        }

        // Nested Types
        internal sealed class RequestState
        {
            // Methods
            internal RequestState()
            {
            }

            // Fields
            internal bool Enabled;
            /// <summary>
            /// The constructor sets none of these, so they start at false, null and 0.
            /// </summary>
            internal object State;
            internal bool Completed;
            internal string Name;
            internal string Text;
            internal byte[] Data;
            internal bool Active;
            internal long Start;
            internal long Total;

            // The names SslConnection reads and sets these by, in the same order.
            internal bool F { get { return Enabled; } set { Enabled = value; } }
            /// <summary>
            /// Each alias reads and writes its field directly, so a value set through one name is
            /// seen through the other.
            /// </summary>
            internal object k { get { return State; } set { State = value; } }
            internal bool O { get { return Completed; } set { Completed = value; } }
            internal string J { get { return Name; } set { Name = value; } }
            internal string h { get { return Text; } set { Text = value; } }
            internal byte[] x { get { return Data; } set { Data = value; } }
            internal bool A { get { return Active; } set { Active = value; } }
            internal long Q { get { return Start; } set { Start = value; } }
            internal long R { get { return Total; } set { Total = value; } }
        }
    }
}
