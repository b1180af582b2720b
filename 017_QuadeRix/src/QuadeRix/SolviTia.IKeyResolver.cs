/*
 * Public lookup with one method mapping an SqlFunction to a key string and a separate bool test
 * for the same function.
 */
namespace QuadeRix {
    public interface IKeyResolver {
        string ResolveKey(SqlFunction function);
        bool HasKey(SqlFunction function);
    }
}
