/*
 * Shared static pieces for the SFTP operations: XML fragments for the server inputs and the sftp
 * namespace that UploadOperation.Info splices into its description, an exception factory that
 * prefixes codes with "sftp:", numeric firewall type fields, and ConfigureFirewall, which turns a
 * firewall type string into calls on an SftpClient.
 */
using System;
using SFTPConnector10U;

using MelmeTro;

namespace SFTPConnector10U {
    /// <summary>
    /// Shared inputs and helpers for the SFTP operations.
    /// </summary>
    internal sealed class SftpHelpers
    {
        /// <summary>
        /// Inputs carry a description and, where present, a default and a settings source; per
        /// their own descriptions, store type 6 is a PEM key and host key ANY accepts whatever key
        /// the server presents.
        /// </summary>
        public static String ServerInputsXml = "<input name=server              desc='The remote host whose files will be listed.' required=true source='sftp_server' />" +
        "<input name=port                desc='The remote port the sftp server is listening to.' default='22' source='sftp_port' />" +
        "<input name=user                desc='The user to be used for authentication.' required=true source='sftp_user' />" +
        "<input name=sshauthmode         desc='The authentication mode to use while connecting.' values='PASSWORD,PUBLICKEY,MULTIFACTOR' default='PASSWORD' required=true />" +
        "<input name=password            desc='The password to be used for authentication.  Required if sshauthmode is password.' source='sftp_password' />" +
        "<input name=sshcertstoretype    desc='The type of store in which the authentication certificate exists.  Required if sshauthmode is publickey.  Possible values are 0=UserStore, 1=MachineStore, 2=PFXFile, 3=PFXBlob, 6=PEMKey.' default='6' />" +
        "<input name=sshcertstore        desc='The store in which the authentication certificate exists.  Required if sshauthmode is publickey.' />" +
        "<input name=sshcertpassword     desc='The password for the certificate to use for authentication.  Required if sshauthmode is publickey.' />" +
        "<input name=sshserverhostkey    desc='The server host key to accept from the server in order to allow the connection.  Special value ANY will accept any host key presented by the server.' default='ANY' required=true />";
        public static String NamespaceXml = "<ns prefix='sftp' name='http://ns.example/ns?SftpOps/v1/' />";

        /// <summary>
        /// CreateException("upload", "Invalid local paths.") yields an RSBException with code
        /// "sftp:upload".
        /// </summary>
        public static RSBException CreateException(string code, string message) {
            RSBException exception = new RSBException("sftp:" + code, message);
            return exception;
        }

        /// <summary>
        /// These are public static fields, not constants, so they can be reassigned;
        /// ConfigureFirewall passes the literals 1, 2 and 3 rather than reading FirewallTunnel,
        /// FirewallSocks4 and FirewallSocks5, so changing these fields does not affect it.
        /// </summary>
        public static int FirewallHttp = 5;
        public static int FirewallCustom = 4;
        public static int FirewallTunnel = 1;
        public static int FirewallNone = 0;
        public static int FirewallSocks4 = 2;
        public static int FirewallSocks5 = 3;

        public static void ConfigureFirewall(SftpClient client, SelfFeedSettings firewall, SftpSettings settings) {
            string firewallType = SetOfAttributeEntries.ReadEnvironmentVariable<string>(firewall.GetFirewallType(), 159, 235), firewallHost = firewall.GetFirewallHost();
            string firewallUser = firewall.GetFirewallUser();
            string firewallPassword = firewall.GetFirewallPassword();
            // string.Equals here is ordinal and case-sensitive, so only the exact lowercase
            // literals pick a branch; an unrecognized type that passes this check skips client.D
            // and client.l but still reaches the three calls below.
            if(!StringHelper.Z(firewallType) && !string.Equals("none", firewallType)) {
                if(string.Equals("tunnel", firewallType)) {
                    client.D(1);
                    // Tunnel passes 1 with a port looked up using 80; both SOCKS branches pass
                    // 1080, the conventional SOCKS port.
                    client.l(firewall.GetFirewallPort(80));
                } else if(string.Equals("socks4", firewallType)) {
                    client.D(2);
                    client.l(firewall.GetFirewallPort(1080));
                } else if(string.Equals("socks5", firewallType)) {
                    client.D(3);
                    client.l(firewall.GetFirewallPort(1080));
                }
                client.H(firewallHost);
                client.P(firewallUser);
                client.F(firewallPassword);
            }
        }
    }
}
