/*
 * Exception for a date value that cannot be parsed; both constructors pass an empty first argument
 * to RSBException, and the second copies the wrapped exception's message and stack trace.
 */
namespace FormulaEngine
{
    using MelmeTro;
    using System;

    internal class DateParseException : RSBException
    {
        // Methods
        public DateParseException(string message) : base("", message)
        {
        }

        public DateParseException(Exception e) : base("", e.Message, e.StackTrace)
        {
        }
    }
}
