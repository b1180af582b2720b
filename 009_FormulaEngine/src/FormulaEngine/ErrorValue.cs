/*
 * Defines the fixed set of spreadsheet error values, each pairing an integer code with its display
 * text such as "#DIV/0!". The constructor is private, so these static instances are the only ones
 * that exist. Parse maps error text back to one of them and returns the shared instance, not a new
 * object.
 */
using System;
using FormulaEngine;

namespace FormulaEngine
{
    internal sealed class ErrorValue
    {
        ////////////////////////////////////////////////////////////////////
        //  Static Vars.
        ////////////////////////////////////////////////////////////////////

        public static ErrorValue //
          DivideByZero = new ErrorValue(7, "#DIV/0!"),// Division by zero error
          NotAvailable = new ErrorValue(42, "#N/A"),// Value not available
          InvalidName = new ErrorValue(29, "#NAME?"),// Name error
          NullReference = new ErrorValue(0, "#NULL!"),// Null intersection error
          InvalidNumber = new ErrorValue(36, "#NUM!"),// Number error
          InvalidReference = new ErrorValue(23, "#REF!"),// Invalid cell reference error
          InvalidValue = new ErrorValue(15, "#VALUE!"),// Invalid value type error
          CircularReference = new ErrorValue(-1, "#CIRCULARREF!"),// Circular reference error
          Empty = new ErrorValue(-2, "");// Empty string error code

        /// <summary>
        /// Code and text are set once in the constructor and never changed afterwards.
        /// </summary>
        private int code;
        private string text = "";

        private ErrorValue(int code, string text)
        {
            this.code = code;
            this.text = text;
        }

        public int GetCode()
        {

            int result = code;
            return result;
        }

        public string GetText()
        {

            string result = text;
            return result;
        }

        public override string ToString()
        {
            return text;
        }

        public static ErrorValue Parse(string name)
        {

            // Text that does not start with '#' is rejected, and so is the empty string, so Parse
            // never returns Empty.
            if (name == null || name.Length == 0 || name[0] != '#')
            { return null; }
            // Upper-casing makes the match case-insensitive: "#div/0!" resolves to DivideByZero.
            name = name.ToUpper();
            if (DivideByZero.GetText().Equals(name))
            { return DivideByZero; }
            if (NotAvailable.GetText().Equals(name))
            { return NotAvailable; }
            if (InvalidName.GetText().Equals(name))
            { return InvalidName; }
            if (NullReference.GetText().Equals(name))
            { return NullReference; }
            if (InvalidNumber.GetText().Equals(name))
            { return InvalidNumber; }
            if (InvalidReference.GetText().Equals(name))
            { return InvalidReference; }
            if (InvalidValue.GetText().Equals(name))
            { return InvalidValue; }
            if (CircularReference.GetText().Equals(name))
            { return CircularReference; }
            // Unknown error text such as "#FOO" gives null rather than an error instance.
            return null;
        }
    }
}
