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
            // Only 32 bits of the GUID survive, written in lowercase hex without padding, so ids
            // are short but can collide.
            return Guid.NewGuid().GetHashCode().ToString("x");
        }

        public IdGenerator()
        {
        }
    }
}
