using System;

namespace FormulaEngine
{
    /// <summary>
    /// Creates short random identifiers.
    /// </summary>
    internal class IdGenerator
    {
        public static string NewId()
        {
            // The full new GUID is kept, as 32 hex digits.
            return Guid.NewGuid().ToString("N");
        }

        public IdGenerator()
        {
        }
    }
}
