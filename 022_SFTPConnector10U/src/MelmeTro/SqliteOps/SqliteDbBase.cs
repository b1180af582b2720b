/*
 * Shared base for the SQLite operations: it maps parameter type names to the numeric codes the
 * data command uses and builds the connection string from either a database path or an explicit
 * URL.
 */
using System;
using System.Web;

using MelmeTro;
using SFTPConnector10X;

namespace MelmeTro.SqliteOps {
	public class SqliteDbBase : DbOpBase {
		protected internal override int ConvertParamType(int dbType, String typeName) {
			int ret;
			// Names are matched ignoring case; any name other than String, Integer, Double or Blob
			// throws instead of falling back to a default code.
			if (StrUtil.EqualsIgnoreCase(typeName, "String")) ret = 1;  //$NON-NLS-1$
			else if (StrUtil.EqualsIgnoreCase(typeName, "Integer")) ret = 2;  //$NON-NLS-1$
			else if (StrUtil.EqualsIgnoreCase(typeName, "Double")) ret = 3;  //$NON-NLS-1$
			else if (StrUtil.EqualsIgnoreCase(typeName, "Blob")) ret = 7;  //$NON-NLS-1$
			else throw new ConnectorException("SqliteOps doesn't support the '" + typeName + "' parameter type.");
			return ret;
		}

		protected internal string GetSqliteDbUrl(RSBContext ctx) {
			var db = ctx.MapPath(GetDatabase(ctx));
			string dburl;
			// A database given as a path takes precedence; it is resolved through MapPath and
			// lowercased, for example "Data/App.db" becoming "Version=3,uri=file:" followed by the
			// lowercased mapped path.
			if (db != null && db != "") {
				dburl = "Version=3,uri=file:" + db.ToLower();
			} else {
				var dburl0 = GetDbUrl(ctx);
				// When neither a database path nor a dburl is given, the operation fails instead
				// of opening a default database.
				if (dburl0 == null) {
					throw new ConnectorException("Please provide database or dburl.");
				}
				dburl = dburl0;
			}
			return dburl;
		}
	}
}
