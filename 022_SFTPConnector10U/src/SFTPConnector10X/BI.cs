/*
 * Sets the inherited members R, o and e to 0, 1 and 2.
 */
namespace SFTPConnector10X
{
    using MelmeTro;
    
    internal sealed class BI : eU
    {
        /// <summary>
        /// Runs once, before BI is first instantiated or its statics accessed.
        /// </summary>
        static BI()
        {
            R = 0;
            o = 1;
            e = 2;
        }
    }
}
