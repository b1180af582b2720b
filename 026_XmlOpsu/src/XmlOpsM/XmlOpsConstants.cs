/*
 * Gives three inherited static members the distinct values 0, 1 and 2 once, when the type is first
 * used.
 */
namespace XmlOpsM
{
    sealed internal class XmlOpsConstants : XmlOpsBase
    {
        static XmlOpsConstants()
        {
            L = 0;
            C = 1;
            J = 2;
        }
    }
}
