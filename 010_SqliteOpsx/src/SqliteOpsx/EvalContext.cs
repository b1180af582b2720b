namespace SqliteOpsx
{
    /// <summary>
    /// Supplies the values of function columns while a criteria tree is evaluated.
    /// </summary>
    public interface EvalContext
    {
        bool HasColumn(FunctionCall column);
        string Read(FunctionCall column);
    }
}
