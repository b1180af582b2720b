/*
 * Runs a database connection test for a port by copying the port's connection settings into an
 * item and handing it to the database test feed. Exec defers entirely to the base class. The
 * connection and Context members that Run reads come from DatabasePortOperation.
 */
using System.Net;
using System.Runtime.InteropServices;

using QuadeRix;

namespace MelmeTro.DatabaseOps
{
    /// <summary>
    /// Tests the connection to the database of a port.
    /// </summary>
    public class TestConnection : DatabasePortOperation, RSBOperation
    {
        public override string Info()
        {
            return "<rsb:info desc='Test the connection to database.'>" +
                        "<input name=PortId      desc='Port ID' required=true />" +
                    "</rsb:info>";
        }
        /// <summary>
        /// All the work is done by the base implementation.
        /// </summary>
        public override void Exec(RSBContext context)
        {
            base.Exec(context);
        }

        /// <summary>
        /// Passes the port's connection settings to the database test operation.
        /// </summary>
        protected internal override void Run()
        {
            // The item carries four attributes, taken from the port's connection object, in the
            // form the DbOps test expects.
            RSBItem item = Context.CreateItem();

            item.SetAttr("provider", connection.GetConnectionKind());
            item.SetAttr("conn", connection.GetDefaultLocation());
            item.SetAttr("user", connection.GetUserName());
            item.SetAttr("password", connection.GetSendFolder());

            // The result of the test flows through GetFeed, and this method adds no output of its
            // own.
            Context.GetFeed(new DbOps.TestConnection(), item);
        }

        /// <summary>
        /// With false, HttpWebRequest does not buffer the request body in memory.
        /// </summary>
        internal static void SetStreamBuffering(HttpWebRequest request, bool allow)
        {
            request.AllowWriteStreamBuffering = allow;
        }

        /// <summary>
        /// LayoutKind.Auto lets the runtime reorder these fields, so the struct must not be used
        /// for interop marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct ConnectionState2
        {
            internal byte[] Payload;
            internal ulong Size;
            internal bool IsValid;
        }
    }
}
