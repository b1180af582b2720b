namespace App.Metadata
{
    /// <summary>
    /// Constant names used for entry types and access modes.
    /// </summary>
    sealed internal class IoConstants
    {
        /// <summary>
        /// Static name for the type "file".
        /// </summary>
        public static string FileType = "file";
        /// <summary>
        /// Static name for the type "dir".
        /// </summary>
        public static string DirectoryType = "dir";
        /// <summary>
        /// Static name for the type "all".
        /// </summary>
        public static string AllType = "all";
        /// <summary>
        /// Static name for the type "unknown".
        /// </summary>
        public static string UnknownType = "unknown";
        /// <summary>
        /// Mode token "r".
        /// </summary>
        public static string ReadMode = "r";
        /// <summary>
        /// Mode token "w".
        /// </summary>
        public static string WriteMode = "w";
        /// <summary>
        /// Mode token "+".
        /// </summary>
        public static string AppendMode = "+";
        /// <summary>
        /// Mode token "f".
        /// </summary>
        public static string FileMarker = "f";
        /// <summary>
        /// Mode token "b".
        /// </summary>
        public static string BinaryMode = "b";
        /// <summary>
        /// Empty mode for "text".
        /// </summary>
        public static string EmptyString = "";
        /// <summary>
        /// Static representation of utf-8
        /// </summary>
        public static string DefaultEncoding = "utf-8";
    }
}
