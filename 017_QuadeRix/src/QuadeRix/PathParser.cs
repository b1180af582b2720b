/*
 * Parses one step of a profile rule into up to three parts: a path in slot.s, a key and value pair
 * in key and slot.c, and a positive index in status. ParsePath clears all three first. It then
 * either takes an "@" rule whole through ParseKeyValue, or splits a "name[inner]" form so that the
 * name becomes the path and the bracket content goes to ParseKeyValue or ParseIndex. The Has, Is
 * and Get methods report which parts were filled, and Matches and MatchesPath test a StringPairMap
 * against the key pair or the path. The parse methods return 0 when a rule is accepted and 1 when
 * it is rejected.
 */
using System.Security.Cryptography;

namespace QuadeRix
{
    internal sealed class PathParser
    {
        private TextBuffer2 key;
        private int status;
        private UdpConnection.ReceiveSlot slot;

        // Methods
        public PathParser()
        {
            this.slot = new UdpConnection.ReceiveSlot();
            this.key = new TextBuffer2();
            this.slot.c = new TextBuffer2();
            this.slot.s = new TextBuffer2();
            this.Reset();
        }

        public void Reset()
        {
            // -1 marks that no index was parsed; IsActive treats only positive values as set.
            this.status = -1;
            this.key.Reset();
            this.slot.c.Reset();
            this.slot.s.Reset();
        }

        private void KeepRange(TextBuffer2 source, int startIndex, int endIndex)
        {
            source.H(startIndex, endIndex);
        }

        private void DropBefore(TextBuffer2 source, int startIndex)
        {
            source.db(startIndex);
        }

        public int ParsePath(string rule)
        {
            // Each call takes exactly one of the forms below, and this Reset ensures a rejected
            // rule leaves no part from an earlier call behind.
            Reset();

            var ruleBuffer = new TextBuffer2();
            ruleBuffer.Set(rule);

            int num;

            if (ruleBuffer.dE("@"))
            {
                num = this.ParseKeyValue(ruleBuffer.GetText());
            }
            else
            {
                num = ruleBuffer.IndexOf("[");
                var close = ruleBuffer.IndexOf("]");
                // For "item[2]", IndexOf gives 4 and 6, so the path gets KeepRange(0, 4), the
                // inner text gets KeepRange(5, 6), and the rule buffer gets DropBefore(7) to test
                // for text after "]".
                if (num >= 0 && close > num)
                {
                    var inner = new TextBuffer2();
                    this.slot.s.Set(rule);
                    this.KeepRange(this.slot.s, 0, num);
                    this.slot.s.X();
                    inner.Set(rule);
                    this.KeepRange(inner, num + 1, close);
                    inner.X();
                    this.DropBefore(ruleBuffer, close + 1);
                    ruleBuffer.X();
                    // Text after "]" rejects the rule and clears the path already stored, so the
                    // caller sees neither part.
                    if (ruleBuffer.GetLength() > 0)
                    {
                        this.slot.s.Reset();
                        num = 1;
                    }
                    else if (inner.dE("@"))
                    {
                        num = this.ParseKeyValue(inner.GetText());
                    }
                    else
                    {
                        num = this.ParseIndex(inner.GetText());
                    }
                }
                else if (num < 0 && close < 0)
                {
                    // With no brackets at all, the whole rule becomes the path and is accepted.
                    this.slot.s.Set(rule);
                    this.slot.s.X();
                    num = 0;
                }
                else
                {
                    // A lone bracket, or "]" before "[", is rejected without storing anything.
                    num = 1;
                }
            }
            return num;
        }

        public bool IsActive()
        {
            bool value = this.status > 0;
            return value;
        }

        public bool HasKey()
        {
            // A key without a value, or a value without a key, does not count.
            bool value = this.key.GetLength() > 0 && this.slot.c.GetLength() > 0;
            return value;
        }

        public bool HasPath()
        {
            bool value = this.slot.s.GetLength() > 0;
            return value;
        }

        public string GetPath()
        {
            var path = this.slot.s.GetText();
            return path;
        }

        public int GetStatus()
        {
            int value = this.status;
            return value;
        }

        public bool Matches(StringPairMap map)
        {
            TextBuffer2 found = new TextBuffer2();
            // The key is looked up with TryGetByPrefix, and there is a match only if the found
            // entry also passes dn against the value text; a missing key gives false.
            bool result = map.TryGetByPrefix(this.key.GetText(), found) && found.dn(this.slot.c.GetText());
            return result;
        }

        public bool MatchesPath(StringPairMap map)
        {
            if (this.slot.s.dn(map.GetText()))
            {
                return true;
            }

            var text = new TextBuffer2();
            text.Append(map.GetText());

            var suffix = new TextBuffer2();
            suffix.Append(":");
            suffix.Append(this.slot.s.GetText());

            // Otherwise ":" plus the path is built: for path "name" that is ":name", five
            // characters, and dy is tried only when the map text is longer, so at least six
            // characters.
            if (suffix.GetLength() < text.GetLength() && text.dy(suffix.GetText()))
            {
                return true;
            }

            return false;
        }

        private int ParseKeyValue(string userKeyString)
        {
            var buffer = new TextBuffer2();
            buffer.Set(userKeyString);

            if (buffer.dE("@"))
            {
                var equals = buffer.dj('=');
                // equals > 0 needs the "=" to come after the leading "@". If dj reports 5, the key
                // gets KeepRange(1, 5) and the value gets DropBefore(6).
                if (equals > 0)
                {
                    this.key.Set(buffer.GetText());
                    this.slot.c.Set(buffer.GetText());
                    this.KeepRange(this.key, 1, equals);
                    this.DropBefore(this.slot.c, equals + 1);
                    this.key.X();
                    this.slot.c.X();
                    return 0;
                }
            }

            // Both parts are cleared on rejection, so HasKey cannot report a half-parsed pair.
            this.key.Reset();
            this.slot.c.Reset();
            return 1;
        }

        private int ParseIndex(string text)
        {
            var buffer = new TextBuffer2();
            buffer.Set(text);
            // Zero and negative results from iy are rejected and status goes back to -1, so
            // IsActive stays false.
            this.status = buffer.iy();
            if (this.status > 0)
            {
                return 0;
            }
            this.status = -1;
            return 1;
        }
    }
}
