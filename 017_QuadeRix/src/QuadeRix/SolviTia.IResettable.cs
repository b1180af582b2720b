/*
 * Adds a parameterless Reset to everything IKeywordResolver requires.
 */
namespace QuadeRix {
    internal interface IResettable : IKeywordResolver {
        void Reset();
    }
}
