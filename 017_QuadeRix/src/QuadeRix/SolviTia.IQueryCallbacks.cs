/*
 * Internal query callbacks for begin, execute, bind, cancel and an int-keyed option. Bind takes a
 * values array and a flags array.
 */
namespace QuadeRix {
    internal interface IQueryCallbacks {
        void BeginQuery(string name, string value, string text);
        void ExecuteQuery(string name, string value, string text, string extra);
        void BindParameters(string name, string[] values, string text, bool[] flags);
        void CancelQuery(string name, string value);
        void SetOption(int code, string value);
    }
}
