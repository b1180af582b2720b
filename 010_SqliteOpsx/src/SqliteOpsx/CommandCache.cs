/*
 * Plain data holder pairing a table name and alias with a default token and an owning Criteria.
 */
using System.Web;
using System.Data.Common;
using System.Security.Principal;
using MelmeTro;
using System.Management;

namespace SqliteOpsx

{
    public class CommandCache
    {

        public CommandCache()
        {
        }

        public string TableName = "";
        public string Alias = "";
        public Token DefaultToken = Token.Null;

        public Criteria Owner = null;
    }

}
