namespace QuadeRix {
    /// <summary>
    /// Holds the parsed packets of a PgpKey3.
    /// </summary>
    internal sealed class PgpKeyStore {
        /// <summary>
        /// The key packet (public or secret), the user ids with their signatures, the primary user
        /// id text, the revocations and the direct signatures of one key.
        /// </summary>
        internal sealed class KeyState {
            internal KeyPacketBase m_SecretPacket;
            internal ElementList m_UserIds;
            internal ElementList m_OfflineSignatures;
            internal ElementList m_Signatures;
            internal TextBuffer2 m_PrimaryUserIds;
        }

        /// <summary>Whether a file name matches a wildcard pattern (WildcardMatcher); ignoreCase compares both lower-cased.</summary>
        internal static bool A(string name, string pattern, bool ignoreCase) { return ignoreCase ? WildcardMatcher.MatchWildcard(name.ToLowerInvariant(), pattern.ToLowerInvariant()) : WildcardMatcher.MatchWildcard(name, pattern); }
    }
}
