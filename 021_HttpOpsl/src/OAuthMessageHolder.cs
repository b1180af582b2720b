namespace HttpOpsl
{
    /// <summary>Holds the message table OAuthMessages fills and reads its translations from.</summary>
    internal sealed class OAuthMessageHolder
    {
        internal sealed class MessageStore
        {
            internal QuadeRix.TypedTable<string, string> Translations;
        }
    }
}
