/*
 * Extends ArrayList with named helpers for size, insertion, removal, lookup and printing, and each
 * one forwards to a static helper elsewhere, passing this list. RemoveFrom acts as a resize: it
 * trims the tail or pads with nulls. LastItem throws on an empty list, and ToString and Clone
 * override the ArrayList versions.
 */
using nsoftware.BribeNexSSL;
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
namespace XmlOpsu {
    internal sealed class ObjectList : System.Collections.ArrayList {
        public ObjectList() {
        }

        public ObjectList(System.Collections.ICollection items) : base(items) {
        }

        public ObjectList(int capacity) : base(capacity) {
        }

        internal int ItemCount() {
            int count = CryptoProvider.GetListCount(this, 794, 889);
            return count;
        }

        internal void RemoveFrom(int index) {
            // For an index below the count, TrimList gets the range from index to the end: with 5
            // items, RemoveFrom(2) passes index 2 and length 3. Otherwise nulls are appended until
            // Count equals index, so RemoveFrom(4) on 2 items adds two nulls, and an index equal
            // to the count changes nothing.
            bool grow = index >= CryptoProvider.GetListCount(this, 164, 199);
            if (!grow) {
                Asn1Wrapper.TrimList(this, index, CryptoProvider.GetListCount(this, 45, 78) - index, 71, 13);
            } else {
                while (index > this.Count) {
                    SetOfAttributeValues.AddItem(this, null, 871, 797);
                }
            }
        }

        internal void InsertAt(object item, int index) {
            MiscHelpers.InsertItem(this, index, item, 202, 147);
        }

        internal void AddItem(object item) {
            SetOfAttributeValues.AddItem(this, item, 70, 60);
        }

        internal void AppendAll(System.Collections.ICollection items) {
            ConnectionInfoQuery.x(this, items, 269, 322);
        }

        /// <summary>
        /// Same as InsertAt, with the two arguments in the opposite order.
        /// </summary>
        internal void InsertItem(int index, object item) {
            this.InsertAt(item, index);
        }

        internal void SetItem(object item, int index) {
            ConnectionWrapper.StoreListItem(this, index, item, 500, 386);
        }

        internal object LastItem() {
            object last;
            // An empty list throws a plain System.Exception instead of returning null.
            bool hasItems = !(CryptoProvider.GetListCount(this, 422, 453) == 0);
            if (!hasItems) {
                throw new System.Exception();
            }
            last = this[CryptoProvider.GetListCount(this, 229, 134) - 1];
            return last;
        }

        internal bool IsEmpty() {
            bool empty = CryptoProvider.GetListCount(this, 963, 928) == 0;
            return empty;
        }

        internal object GetAt(int index) {
            object item = BribeNexSSLException.w(this, index, 667, 662);
            return item;
        }

        internal object ItemAt(int index) {
            object item = BribeNexSSLException.w(this, index, 735, 722);
            return item;
        }

        internal bool TryRemoveItem(object item) {
            // An index of -1 means not found and gives false; otherwise the index is looked up
            // again and that one position is removed.
            int index = SubstringFrom.M(this, item, 251, 165);
            bool found = !(index == -1);
            bool result;
            bool notFound = !found;
            if (!notFound) {
                CertificateEnvelope.RemoveItemAt(this, SubstringFrom.M(this, item, 633, 551), 662, 673);
            }
            result = found;
            return result;
        }

        internal void RemoveItemAt(int index) {
            CertificateEnvelope.RemoveItemAt(this, index, 783, 824);
        }

        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            AssemblyMetadataAttribute.AppendChar(builder, '[', 414, 477);
            int index = 0;
            while (index < this.Count) {
                // A ", " separator goes before every item except the first, and the items sit
                // between '[' and ']', so three items pass the separator twice.
                bool first = index <= 0;
                if (!first) {
                    SubstringRange.x(builder, ", ", 98, 54);
                }
                SubstringRange.x(builder, System.Convert.ToString(BribeNexSSLException.w(this, index, 22, 27)), 988, 904);
                index++;
            }
            builder.Append(']');
            string result = builder.ToString();
            return result;
        }

        public override object Clone() {
            // The ArrayList copy constructor copies element references, so the clone shares its
            // items with this list.
            object copy = new ObjectList(this);
            return copy;
        }

        /// <summary>
        /// Fills buffer with random bytes, none of them zero; the keys are not used.
        /// </summary>
        internal static void FillNonZeroBytes(RandomNumberGenerator generator, byte[] buffer, int key1, int key2) {
            generator.GetNonZeroBytes(buffer);
        }

        /// <summary>
        /// Returns the certificate's extension collection; the keys are not used.
        /// </summary>
        internal static X509ExtensionCollection GetExtensions(X509Certificate2 certificate, int key1, int key2) {
            return certificate.Extensions;
        }
    }
}
