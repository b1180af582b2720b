/*
 * Immutable event data holding one name and one value. Both are set only by the constructor and
 * are not validated, so either may be null.
 */
using System;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using MelmeTro;

namespace QuadeRix {
    public class NameValueEventArgs : EventArgs {
        private string name;
        private string value;
        public NameValueEventArgs(string name, string value) {
            this.name = name;
            this.value = value;
        }
        public string Name {
            get {
                return name;
            }
        }
        public string Value {
            get {
                return value;
            }
        }
    }
}
