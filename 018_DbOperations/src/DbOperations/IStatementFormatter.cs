/*
 * Tests whether a function expression is supported and formats it as text.
 */
namespace DbOperations
{
    public interface IStatementFormatter
    {
        bool CanFormat(FunctionExpression p0);
        string Format(FunctionExpression p0);
    }
}
