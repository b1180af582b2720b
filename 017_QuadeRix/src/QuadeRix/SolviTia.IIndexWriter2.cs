/*
 * A single callback that pairs a name with an int index.
 */
namespace QuadeRix {
    internal interface IIndexWriter2 {
        void AddIndex(string name, int index);
    }
}
