using MelmeTro.includes;
using QuadeRix;

namespace MelmeTro.PortOps
{
    public class TestConnection : RSBOperation
    {
        /// <summary>
        ///  \brief
        ///  "<rsb:info desc='Test the connection to the server/partner.'><input name='portid' description='The id of the partner/port.' required='true'/><output name='ErrorMessage' description='If an error occurred, this will contain the error message.'/></rsb:info>"
        /// </summary>
        public string Info() {
            return "<rsb:info desc='Test the connection to the server/partner.'><input name='portid' description='The id of the partner/port.' required='true'/><output name='ErrorMessage' description='If an error occurred, this will contain the error message.'/></rsb:info>";
        }

        /// <summary>
        ///  \brief
        ///  Exec
        /// 
        /// \param
        /// RSBContext c The context.
        /// </summary>
        public void Exec(RSBContext c)
        {
            GetLicenseInfo.RunWithEmptyBuffers(c);
            object port = Port2.GetPort(DbHelper.ReadDataPath(c), c.GetInput("portid"));
            if ((port as Port2) is RssConnector) {
                c.Call(new DatabaseOps.TestConnection());
            } else {
                object portType = TransferEventsBase.EncodeValue<string>((port as Port2).GetPortType(), ('Ϳ'), 868);
                var uniqueSandbox = PathAndCryptoSupport.JoinPaths<string, string>((portType as string), ("portTestConnection"), 2, 37);
                c.Call(uniqueSandbox);
            }
        }

        internal sealed class HashState
        {
            internal uint[] State;
            internal uint Counter;
        }
    }
}
