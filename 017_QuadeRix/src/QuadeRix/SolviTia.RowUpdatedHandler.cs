/*
 * Internal delegate with the same shape as the ADO.NET row-updated event, taking a sender and a
 * RowUpdatedEventArgs.
 */
using System.Data.Common;

namespace QuadeRix {
    internal delegate void RowUpdatedHandler(object sender, System.Data.Common.RowUpdatedEventArgs e);
}
