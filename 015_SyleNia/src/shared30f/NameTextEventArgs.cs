/*
 * Event data carrying a name and a text that are set once in the constructor and exposed
 * read-only. It also holds helpers that return a ListView's selected items and compare two
 * delegates.
 */
using System;
using System.Web; 
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.ServiceProcess;
using System.ComponentModel.Design;
using System.Management;

namespace shared30f
{
	#region Class NameTextEventArgs

	class NameTextEventArgs : System.EventArgs
    {
        private string name;
        private string text;

        #region Constructors

        public NameTextEventArgs(System.String name, System.String text)
        {
            this.name = name;
            this.text = text;
        }

        #endregion

        #region Properties

        public System.String Name
        {
            get
            {
                return name;
            }
        }

        public System.String Text
        {
            get
            {
                return text;
            }
        }

        #endregion

        internal static System.Windows.Forms.ListView.SelectedListViewItemCollection W<T0>(T0 listView, char key1, char key2) where T0: System.Windows.Forms.ListView
        {
            return listView.SelectedItems;
        }

        internal static bool g<T0,T1>(T0 first, T1 second, char key1, short key2) where T0: System.Delegate where T1: System.Delegate
        {
            // Delegate's != operator compares by target and method, so two separate delegates for
            // the same method on the same object give false. The keys are ignored.
            return (System.Delegate) first != (System.Delegate) second;
        }
    }

	#endregion
}
