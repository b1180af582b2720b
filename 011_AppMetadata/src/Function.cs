/*
 * Root type shared by the function classes and the parenthesis tokens. It requires a name and a
 * rank, defaults to scalar and to not accepting references, and exposes three shared token
 * instances as static fields created when the type is initialized.
 */
namespace App.Metadata
{
    internal abstract class Function
    {
        public abstract string GetName();
        public abstract int GetRank();
        public virtual bool IsScalar()
        {
            bool result = true;
            return result;
        }
        public virtual bool AcceptsReference()
        {
            bool result = false;
            return result;
        }
        protected Function()
        {
        }
        public static Function Primary = new OpenParenthesisToken();
        public static Function Secondary = new CloseParenthesisToken();
        public static Function Tertiary = new OpenGroupToken();
    }
}
