using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using MelmeTro;
using System.ComponentModel;

namespace QuadeRix {
    [ToolboxItem(false)]
    public class RepeaterItem : System.Web.UI.Control, System.Web.UI.INamingContainer {
        private MelmeTro.RSBItem item;

        public MelmeTro.RSBItem Item {
            get {
                return item;
            }
            set {
                item = value;
            }
        }
        /// <summary>
        /// Returns the column value in the current feed row.
        /// </summary>
        [IndexerName("Attribute")]
        public string this[string name] {
            get {
                // Returns null when the value is not a string. Throws when Item is null, which is
                // the case for recreated and empty-template rows.
                return Item.GetAttr(name) as string;
            }
        }
        /// <summary>
        /// Returns the column value in the current feed row.
        /// </summary>
        [SpecialName]
        public string GetAttribute(string name, int index) {
            // Direct cast, so a value that is not a string throws instead of returning null.
            return (string)Item.GetAttr(name, index);
        }
        /// <summary>
        /// Returns the number of values of the column in the current feed row.
        /// </summary>
        public int GetAttributeCount(string name) {
            return Item.GetAttrCount(name);
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="item"></param>
        public RepeaterItem(MelmeTro.RSBItem item) {
            this.item = item;
        }
    }
}
