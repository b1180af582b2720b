/*
 * Thrown by ListCursor.NextItem when no item is left to return.
 */
using System;

namespace App.Data.Sql {
    internal sealed class NoMoreElementsException : Exception {
        internal NoMoreElementsException() : base("No more elements.") { }
    }
}
