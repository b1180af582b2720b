/*
 * Event data for ItemCreated. It hands subscribers the RepeaterItem container built for one feed
 * item, read-only through Control.
 */
using System;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using MelmeTro;

namespace QuadeRix {
    /// <summary>
    /// Event args used when an item is loaded
    /// </summary>
    public class ItemEventArgs : System.EventArgs {
        private QuadeRix.RepeaterItem item;

        public QuadeRix.RepeaterItem Control {
            get {
                return item;
            }
        }

        public ItemEventArgs(QuadeRix.RepeaterItem item) {
            this.item = item;
        }
        #region Snapshot
        /// <summary>
        /// LayoutKind.Auto lets the runtime choose field order and packing, so this struct has no
        /// fixed memory layout for unmanaged code.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct Snapshot {
            internal string Name;
            internal FileLogger Payload;
            internal bool IsEnabled;
            internal long Ticks;
        }
        #endregion
    }
}
