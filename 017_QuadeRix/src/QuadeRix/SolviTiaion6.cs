/*
 * Sealed SdbAttribute subclass that passes its constructor arguments to the base class, exposes
 * the name and value through short accessors, and can return a shallow copy of itself.
 */
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;

using MelmeTro;

namespace QuadeRix {
    sealed internal class SolviTiaion6 : SdbAttribute {
        public SolviTiaion6() {
        }

        public SolviTiaion6(string connectionstring) : base(connectionstring) {
        }

        public SolviTiaion6(string connectionstring, string provider) : base(connectionstring, provider) {
        }

        // The attribute's name and value, as the queue wrapper (ConnectionWrapper3) reads them.
        public string o() { return GetName(); }
        public string n() { return GetValue(); }



        /// <summary>
        /// MemberwiseClone shares any reference-typed fields between the copy and the original, and
        /// the result comes back as object, so callers must cast it.
        /// </summary>
        public object ShallowCopy() {
            object x = this.MemberwiseClone();
            return x;
        }
    }
}
