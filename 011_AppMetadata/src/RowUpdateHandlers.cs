/*
 * Delegate shapes for handlers of data adapter row-updating and row-updated events.
 */
using System.Data.Common;

namespace App.Metadata
{
	internal delegate void RowUpdatingHandler(object sender, RowUpdatingEventArgs e);

	internal delegate void RowUpdatedHandler(object sender, RowUpdatedEventArgs e);
}
