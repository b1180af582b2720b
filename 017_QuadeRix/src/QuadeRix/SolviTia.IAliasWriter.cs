/*
 * Internal void setters, each taking one string or int value and returning nothing.
 */
namespace QuadeRix {
    internal interface IAliasWriter {
        void SetAlias(string alias);
        void SetLimit(int limit);
        void SetOffset(int offset);
        void SetFilter(string filter);
        void SetOrder(string order);
        void SetGroup(string group);
    }
}
