/*
 * Resolves two input strings into one resolved name string.
 */
namespace DbOperations
{
    public interface INameResolver
    {
        string Resolve(string p0, string p1);
    }
}
