/*
 * Error raised while tokenizing or evaluating an expression, with the input position of the
 * failure; -1 means the position is not yet known, and Eval fills it in through SetIndex.
 */
using System;


namespace MelmeTro.Formatters
{
    class CalcException : System.Exception
    {
        private int index;

        public CalcException(int index)
            : base()
        {
            this.index = index;
        }

        public CalcException(int index, string message)
            : base(message)
        {
            this.index = index;
        }

        public int GetIndex()
        {
            return this.index;
        }

        public void SetIndex(int index)
        {
            this.index = index;
        }
    }
}
