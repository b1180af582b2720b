/*
 * Wraps the base translator behind short-named members, and each of them forwards to one base
 * getter, setter or action. The constructor passes both arguments to the base and then sets output
 * format 0. The two static helpers each run their one call only when their two numeric arguments
 * XOR to a fixed value. Otherwise they do nothing, or return null.
 */
using System.Collections.Generic;

namespace QuadeRix
{
    internal sealed class NetworkAdapterReader : XmlWriter2
    {
        /// <summary>
        /// The EDIFACT translator BusConnection4 wraps: the document type starts at EDIFACT.
        /// </summary>
        public NetworkAdapterReader(object helper, object context) : base(helper, context)
        {
            // This runs after the base constructor, so format 0 is in place before callers change
            // it through L or o(int).
            o(0);
        }

        // The translator's members under the names BusConnection4 calls.
        public new string E() { return GetInputData(); }
        public void k(string value) { SetInputData(value); }
        public string A() { return GetInputFile(); }
        public void E(string value) { SetInputFile(value); }
        public int H() { return GetIndent(); }
        public void H(int value) { SetIndent(value); }
        public string X() { return GetOutput(); }
        public void j(string value) { SetOutputData(value); }
        public string o() { return GetOutputFile(); }
        /// <summary>
        /// This calls the same setter as L, and both change the value that v reads back.
        /// </summary>
        public void o(int value) { SetOutputFormat(value); }
        public new void q(string value) { SetOutputFile(value); }
        /// <summary>
        /// This returns the overwrite setting that c writes, not anything about attachments.
        /// </summary>
        public new bool GetAttachments() { return GetOverwrite(); }
        public void c(bool value) { SetOverwrite(value); }
        public string m() { return GetEncoding(); }
        public new void D(string value) { SetEncoding(value); }
        public int v() { return GetOutputFormat(); }
        public void L(int value) { SetOutputFormat(value); }
        public int j() { return GetSuffix(); }
        public void X(int value) { SetSuffix(value); }
        public void Vk(string rule) { AddRenamingRule(rule); }
        public void VV(string file) { LoadRenamingRules(file); }
        public void VE(string file) { SaveRenamingRules(file); }
        public void PP() { Reset(); }
        public void Vp(StreamWrapper stream) { SetInputStream(stream); }
        public void Vj(StreamWrapper stream) { SetOutputStream(stream); }
        public void Pl() { Run(); }

        internal static void QueryAdapterInfo<T>(T interfaces, bool blnPermanent, char q, int q1) where T : System.Collections.IList
        {
            // The list is filled only when q XOR q1 is 103. For example, 'a' (97) and 6 give 97^6
            // = 103. Any other pair leaves interfaces unchanged.
            if ((q ^ q1) - 103 == 0)
            {
                nsoftware.Sys.Internal.Public.SystemIPHlpAPI.GetAdapterInfo(interfaces, blnPermanent);
            }
        }

        internal static System.Security.Cryptography.Oid ExtractOid<T>(T encodedData, short value, int pos) where T : System.Security.Cryptography.AsnEncodedData
        {
            System.Security.Cryptography.Oid oid = null;
            // The Oid is read only when pos XOR value is 36, for example pos 32 and value 4.
            // Otherwise null is returned.
            if ((pos ^ value) - 36 == 0)
            {
                oid = encodedData.Oid;
            }
            return oid;
        }

        /// <summary>
        /// Both fields start as false and null until a caller assigns them.
        /// </summary>
        internal sealed class AdapterEntry
        {
            internal bool IsUp;
            internal TraceWriter Info;
        }
    }
}
