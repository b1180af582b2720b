/*
 * Maps cipher and HMAC algorithm names, such as aes256-ctr or hmac-sha2-256, to byte sizes: cipher
 * block size, cipher key size and MAC output length. Each method tests the name against a fixed
 * chain of groups, stops at the first group that accepts it and returns that group's size. A name
 * accepted by no group throws SftpException2 with code 1005 and a message quoting the name. The
 * methods keep no state, so they can be called in any order.
 */
using System;

namespace SFTPConnector10U
{
    internal sealed class AlgorithmSizes
    {
        /// <summary>
        /// Returns the block length in bytes for the named cipher; the arcfour names give 0 rather
        /// than throwing.
        /// </summary>
        public static int GetCipherBlockSize(string algorithm)
        {
            object message;
            int size;
            // All six AES names share 16-byte blocks, so they sit in one && chain that stops at
            // the first accepted name and leaves notMatched false.
            bool notMatched = !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "aes256-cbc", 'ʰ', 644) && !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "aes256-ctr", 'Ē', 294) && !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "aes192-cbc", 'œ', 359) && !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "aes192-ctr", 'ΐ', 932) && !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "aes128-cbc", 'Ţ', 342) && !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "aes128-ctr", 'Ď', 314);
            if (!notMatched)
            {
                size = 16;
            }
            else
            {
                // Both 3des variants use 8-byte blocks, as do cast128-cbc and blowfish-cbc below,
                // each of which is tested in its own branch.
                notMatched = !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "3des-cbc", '\u0307', 819) && !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "3des-ctr", '\u0300', 820);
                if (!notMatched)
                {
                    size = 8;
                }
                else
                {
                    notMatched = !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "cast128-cbc", 'ΰ', 900);
                    if (!notMatched)
                    {
                        size = 8;
                    }
                    else
                    {
                        notMatched = !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "blowfish-cbc", '\u0344', 880);
                        if (!notMatched)
                        {
                            size = 8;
                        }
                        else
                        {
                            // arcfour128 and arcfour256 go through String.Equals, an exact
                            // ordinal, case-sensitive match, unlike the other names here, which go
                            // through AreStringsEqual.
                            notMatched = !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "arcfour", '\u009C', 168) && !algorithm.Equals("arcfour128") && !algorithm.Equals("arcfour256");
                            if (!notMatched)
                            {
                                // Zero marks the arcfour names as having no block size in this
                                // table; any caller that uses this result as a divisor or step
                                // length has to treat them separately.
                                size = 0;
                            }
                            else
                            {
                                // Reached by any name outside the groups above; nothing is
                                // returned in that case.
                                message = "Cipher algorithm \"" + algorithm + "\" not supported.";
                                throw new SftpException2(1005, (string)message);
                            }
                        }
                    }
                }
            }
            return size;
        }
        /// <summary>
        /// Returns the key length in bytes, not bits. Example: "aes192-ctr" fails the AES-256 test,
        /// is accepted on the AES-192 test and yields 24.
        /// </summary>
        public static int GetCipherKeySize(string algorithm)
        {
            object message;
            int size;
            bool notMatched = !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "aes256-cbc", 'Í', 249) && !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "aes256-ctr", 'ϩ', 989);
            if (!notMatched)
            {
                size = 32;
            }
            else
            {
                notMatched = !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "aes192-cbc", '²', 134) && !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "aes192-ctr", 'k', 95);
                if (!notMatched)
                {
                    size = 24;
                }
                else
                {
                    notMatched = !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "aes128-cbc", 'ĸ', 268) && !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "aes128-ctr", '\u009D', 169);
                    if (!notMatched)
                    {
                        size = 16;
                    }
                    else
                    {
                        notMatched = !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "3des-cbc", 'Ɓ', 437) && !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "3des-ctr", 'ǐ', 484);
                        if (!notMatched)
                        {
                            // 3des gets 24 bytes, the same as aes192, while cast128-cbc and
                            // blowfish-cbc below get 16.
                            size = 24;
                        }
                        else
                        {
                            notMatched = !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "cast128-cbc", 'ʈ', 700);
                            if (!notMatched)
                            {
                                size = 16;
                            }
                            else
                            {
                                notMatched = !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "blowfish-cbc", '\u0013', 39);
                                if (!notMatched)
                                {
                                    size = 16;
                                }
                                else
                                {
                                    // arcfour and arcfour128 give 16 bytes; only arcfour256,
                                    // matched by an exact String.Equals, gives 32.
                                    notMatched = !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "arcfour", 'ν', 905) && !CodeLengthEncoder.AreStringsEqual<string, string>(algorithm, "arcfour128", 'Z', 110);
                                    if (!notMatched)
                                    {
                                        size = 16;
                                    }
                                    else
                                    {
                                        notMatched = !algorithm.Equals("arcfour256");
                                        if (!notMatched)
                                        {
                                            size = 32;
                                        }
                                        else
                                        {
                                            message = "Cipher algorithm \"" + algorithm + "\" not supported.";
                                            throw new SftpException2(1005, (string)message);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return size;
        }
        /// <summary>
        /// Returns the MAC output length in bytes. truncated changes the result only for the
        /// hmac-sha1 group, giving 16 instead of 20, and every other group ignores it.
        /// </summary>
        public static int GetMacSize(string algorithm, bool truncated)
        {
            object message;
            int size;
            // The groups are checked with NameComponent.CheckPrefix in the order sha1, md5,
            // sha2-256, sha2-512, ripemd160, and the first accepted group decides the size.
            bool notMatched = !NameComponent.CheckPrefix<string, string>(algorithm, "hmac-sha1", 'ƣ', 'Ǭ');
            if (!notMatched)
            {
                size = truncated ? 16 : 20;
            }
            else
            {
                notMatched = !NameComponent.CheckPrefix<string, string>(algorithm, "hmac-md5", 'ˉ', 'ʆ');
                if (!notMatched)
                {
                    size = 16;
                }
                else
                {
                    notMatched = !NameComponent.CheckPrefix<string, string>(algorithm, "hmac-sha2-256", 'Ǔ', 'Ɯ');
                    if (!notMatched)
                    {
                        // hmac-sha2-256 gives 32 bytes and hmac-sha2-512 below gives 64.
                        size = 32;
                    }
                    else
                    {
                        notMatched = !NameComponent.CheckPrefix<string, string>(algorithm, "hmac-sha2-512", 'í', '¢');
                        if (!notMatched)
                        {
                            size = 64;
                        }
                        else
                        {
                            notMatched = !NameComponent.CheckPrefix<string, string>(algorithm, "hmac-ripemd160", 'Ȟ', 'ɑ');
                            if (!notMatched)
                            {
                                size = 20;
                            }
                            else
                            {
                                // Unknown MAC names fail with the same 1005 code as unknown
                                // ciphers, so callers can't tell the two cases apart by code
                                // alone.
                                message = "HMAC algorithm \"" + algorithm + "\" not supported.";
                                throw new SftpException2(1005, (string)message);
                            }
                        }
                    }
                }
            }
            return size;
        }
    }
}
