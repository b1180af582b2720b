/*
 * Holds the shared constants for the profile operations, a builder for "a2p:"-prefixed exceptions,
 * and a helper that resolves relative paths against the data directory.
 */
using System;
using System.Web;
using System.Drawing.Imaging;

using MelmeTro;

namespace MelmeTro.As2profileOps 
{
  internal sealed class Util
  {
        public static string NS = "<ns prefix='a2p' name='http://www.melmetro.com/ns?As2profileOps/v1/'/>";
        public static string DDIN = "<input name='datadir' source='tp_datadir' desc='Directory where the trading partner data is stored' default=''/>";

        public static string DATA_DIR = "datadir";
        public static string PROFILE_SELF = "self";

        public static string NS_PREFIX = "a2p";


    public static RSBException CreateException(string name, string message)
    {
        // The code is prefix, colon, name, so "SetSelf" gives "a2p:SetSelf".
        RSBException ex = new RSBException(NS_PREFIX + ":" + name, message);

      return ex;
    }

        public static String SmartFixPath(String dataDir, String path) {
        if(path == null || path.Length == 0) {
            return path;
        }

                try {
                        // A relative path is joined to dataDir only when the result is rooted:
                        // "certs\a.cer" with "C:\data" gives "C:\data\certs\a.cer", while a
                        // relative dataDir or any exception from Path returns the path as given.
                        if(!System.IO.Path.IsPathRooted(path) && System.IO.Path.IsPathRooted(System.IO.Path.Combine(dataDir,path))) {
                        path = System.IO.Path.Combine(dataDir,path);
                        }
                }
                catch(System.Exception) {

                }

        return path;
        }
    }

}
