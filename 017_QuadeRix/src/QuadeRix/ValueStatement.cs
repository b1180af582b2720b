/*
 * Holds SQL text fixed at construction and hands it back unchanged from both GetSql and BuildSql,
 * which ignores the quoter it is given.
 */
using System;

namespace QuadeRix {
    public class ValueStatement : SelectQuery2 {
        internal string Text;
        public ValueStatement(string text) {
            Text = text;
        }
        public string GetSql() {
            object result = Text;
            return result as string;
        }
        public override String BuildSql(IdentifierQuoter quoter) {
            object Out = Text;
            return Out as string;
        }
    }
}
