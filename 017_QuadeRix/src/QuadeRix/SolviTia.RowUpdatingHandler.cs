/*
 * Internal delegate with the same shape as the ADO.NET row-updating event, taking a sender and a
 * RowUpdatingEventArgs.
 */
using System.Data.Common;

namespace QuadeRix {
    internal delegate void RowUpdatingHandler(object sender, System.Data.Common.RowUpdatingEventArgs e);
}
