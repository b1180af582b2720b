/*
 * String constants shared by the Sqlite operations' Info descriptions: output prefixes, the
 * connector name and the parameter type names.
 */
using System;

namespace MelmeTro.SqliteOps
{
    internal sealed class Const
    {
        public const String DB_NAME = "sqlite";
        public const String DB_DRIVER = "" ;

        public const String PREFIX_DB_BLOB = "sqliteblob";

        public const String PREFIX_DB = "sqlite";

        public const String CONNECTOR_NAME = "SqliteOps";

        /// <summary>
        /// Comma-separated type list handed, with the default below, to ParamTypeInput.
        /// </summary>
        public const String PARAM_TYPE_SQL = "String,Integer,Double,Blob";
        public const String PARAM_TYPE_DEFAULT_SQL = "String";

        // driver types
        public static String DRIVER_TYPE_NATIVE = "Native";
        public static String DRIVER_TYPE_MANAGED = "Managed";
        public static String DRIVER_TYPE_EITHER = "Either";
    }
}
