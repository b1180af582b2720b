/*
 * Holds one parsed attribute as four strings and defines how it compares and prints.
 * As2MessageReader fills Name2, Section and Prefix from a resolved name's Prefix, BasePath and
 * Namespace, and fills Value from the attribute text. Against another instance, equality looks
 * only at Section and Name2, while a string is tested by Matches; ToString renders the optional
 * prefix, the name and the quoted value.
 */
using System;

namespace AS2Connector34y
{
    internal sealed class HeaderParameter2 : EdiNodeBase
        {
            internal string Name2;
            internal string Section;
            internal string Prefix;
            internal string Value;

            #region Public Constructors
            public HeaderParameter2(string l, string n, string z, string ae)
            {
                Name2 = l;
                Section = n;
                Prefix = z;
                Value = ae;
            }

            public HeaderParameter2()
            {
                Name2 = "";
                Section = "";
                Prefix = "";
                Value = "";
            }
            #endregion

            #region Public Methods

            public string GetName()
            {
                return Name2;
            }

            public string GetSection()
            {
                return Section;
            }

            public string GetPrefix()
            {
                return Prefix;
            }

            /// <summary>
            /// Returns Value, the attribute text passed as the fourth constructor argument.
            /// </summary>
            public string GetDnName()
            {
                return Value;
            }

            /// <summary>
            /// When StringIndexer.b on l and ":" gives a result above zero, l is compared with
            /// Prefix, ":" and Name2 joined by MatchReader.JoinOrReplace. Otherwise l must equal
            /// Name2 exactly, case included.
            /// </summary>
            public bool Matches(string l)
            {

                if (StringIndexer.b<string, string>(l, ":", 805, 770) > 0)
                    return ConnectorBase.AreEqual<string, string>(l, MatchReader.JoinOrReplace<string, string, string>(Prefix, ":", Name2, 715, 651)
                        , 191, '\u0086');
                else
                    return l.Equals(Name2);
            }

            public override bool Equals(object l)
            {
                EdiNodeBase m;

                if (l is string)
                {
                    return Matches((string)l);
                }
                else if (l is HeaderParameter2)
                {
                    // Prefix and Value are ignored, so instances with the same Section and Name2
                    // but different values are equal.
                    m = (HeaderParameter2)l;
                    return ConnectorBase.AreEqual<string, string>(Section, ((HeaderParameter2)m).Section, 812, '\u0315') && ConnectorBase.AreEqual<string, string>(Name2, ((HeaderParameter2)m).Name2, 242, '\u00cb');
                }
                else
                    return base.Equals(l);

            }

            // Dummy used to avoid compiler nag
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public override String ToString()
            {
                TextBuffer at = new TextBuffer();

                if (HashDeriveBytes.GetStringLength<string>(Prefix, '\u03d7', '\u03c4') > 0)
                    at.AppendText(ContextHelper.JoinStrings<string, string>(Prefix, ":", 'H', '\u0001'));

                Char ou;

                // Single quotes are used when the value has double quotes
                ou = (StringIndexer.b<string, string>(Value, "\"", 191, 152) > 0) ? '\'' : '"';

                // After any prefix part comes the name, '=', and the value in the chosen quote;
                // Name2 id with Value a gives id="a".
                at.AppendText(string.Concat(new object[] { Name2, "=", ou, Value, ou }));

                return ((String)at.ToText());
            }
            #endregion

        /// <summary>
        /// MemberwiseClone makes a shallow copy. The four fields are immutable strings, so changing
        /// a field on the copy leaves the original alone.
        /// </summary>
        public override object Clone()
        {
            Object clone = this.MemberwiseClone();
            return clone;
        }

        internal sealed class TextBufferHolder
        {
            internal TextBuffer Builder;

            internal TextBufferHolder()
            {
            }
        }
    }
}
