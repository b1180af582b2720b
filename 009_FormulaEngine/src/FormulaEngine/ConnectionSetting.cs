using System;

namespace FormulaEngine
{
    /// <summary>
    /// Value object used to hold the key and value of one connection string setting. 
    /// </summary>
    internal sealed class ConnectionSetting
    {
        /// <summary>
        /// Key is stored lower case by the parser; Value stays null when the key has no "=".
        /// </summary>
        public String Key, Value;
    }

}
