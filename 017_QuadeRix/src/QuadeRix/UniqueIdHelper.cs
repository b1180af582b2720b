/*
 * Builds identifier strings from an object by hashing it and passing the result through
 * DataCodec.TransformToText. It also completes a bare mailbox name with the domain taken from a
 * sender string. BuildSessionKey and GenerateId differ only in parameter type and both pass mode
 * 6.
 */
using System;

namespace QuadeRix
{
    internal sealed class UniqueIdHelper
    {
        public static string BuildSessionKey(CipherRunner runner)
        {
            return GenerateIdOfLength(runner, 6);
        }

        public static string GenerateId(object owner)
        {
            return GenerateIdOfLength(owner, 6);
        }

        /// <summary>
        /// As BuildSessionKey, with the digest transform given: 6 (MD5) or 7 (SHA-1), then hex.
        /// </summary>
        public static string GenerateIdOfLength(object owner, int mode)
        {
            string text = (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", MelmeTro.help.mft.pg_RSBbreak_rst.ComputeHash<object>(owner, 'ʴ', 679), 23, 26);
            // ArrayUtil.A() is added to a second hash taken over text, and the sum is appended to
            // text. The mode argument selects the inner TransformToText step, and 8 is always the
            // outer one.
            long num = ArrayUtil.A() + MelmeTro.help.mft.pg_RSBbreak_rst.ComputeHash<object>(text, 'ˋ', 728);
            return DataCodec.TransformToText(8, DataCodec.TransformToText(mode, text + num));
        }

        public static string MergeEmailAddress(string address, string sender)
        {
            return NormalizeAddress(address, sender);
        }

        public static string NormalizeAddress(string address, string sender)
        {
            // A '<' at any position, including position 0, is treated as an angle-bracket form.
            bool flag = sender.IndexOf('<') >= 0;
            if (flag)
            {
                int num = sender.IndexOf('<') + 1;
                flag = (num > 0);
                if (flag)
                {
                    int num2 = sender.IndexOf('>', num);
                    flag = (num2 > num);
                    if (flag)
                    {
                        sender = sender.Substring(num, num2 - num);
                    }
                    else
                    {
                        sender = sender.Substring(num);
                    }
                }
            }
            flag = (address.IndexOf('@') < 0);
            if (flag)
            {
                // An '@' at index 0 is not used as a split point; the whole sender gets another
                // '@' in front. An empty sender yields the suffix '@', so 'user' becomes 'user@'.
                int num3 = sender.IndexOf('@');
                flag = (num3 > 0);
                if (flag)
                {
                    sender = sender.Substring(num3);
                }
                else
                {
                    sender = "@" + sender;
                }
                flag = (address.IndexOf(sender) < 0);
                if (flag)
                {
                    address += sender;
                }
            }
            return address;
        }
    }
}
