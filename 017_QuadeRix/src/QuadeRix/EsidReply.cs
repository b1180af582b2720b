namespace QuadeRix
{
    /// <summary>
    /// End-of-session reply: a reason code plus an optional key used to build the reason text.
    /// </summary>
    internal sealed class EsidReply
    {
        private string esidKey;
        private MacData.MacState state = new MacData.MacState();

        public EsidReply()
        {
            Reset();
        }

        public void Reset()
        {
            state.Count = 0;
            esidKey = "";
        }

        public int GetEsidCode()
        {
            return state.Count;
        }

        public string GetEsidKey()
        {
            return esidKey;
        }

        public void SetEsidCode(int code)
        {
            state.Count = code;
        }

        public void SetEsidKey(string key)
        {
            esidKey = key;
        }

        /// <summary>
        /// Level 3 appends a three-digit byte length, the reason text and a terminator; level 0
        /// writes code only, with no terminator; every other level writes code plus terminator. A
        /// zero code always writes "00" and, at level 3, an empty reason with length "000".
        /// </summary>
        public void WriteEsid(PacketBuffer packet, int level)
        {
            string code = state.Count == 0 ? "00" : OdetteFtpHelper.FormatReasonCode(state.Count);
            if (level == 3)
            {
                string reason = state.Count == 0 ? "" : OdetteFtpHelper.GetAbortReason(state.Count, esidKey);
                byte[] reasonBytes = EncodingHelper.EncodeAsciiText(reason);
                packet.WriteText("F");
                packet.WriteText(code);
                packet.WriteNumericText((long)reasonBytes.Length, 3, "ESID reson");
                packet.WriteBytes(reasonBytes);
                packet.WriteBytes(SessionBase.crLfBytesCr);
            }
            else if (level == 0)
            {
                packet.WriteText("F");
                packet.WriteText(code);
            }
            else
            {
                packet.WriteText("F");
                packet.WriteText(code);
                packet.WriteBytes(SessionBase.crLfBytesCr);
            }
        }
    }
}
