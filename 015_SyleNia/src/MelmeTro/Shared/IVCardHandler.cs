namespace MelmeTro.Shared
{
    /// <summary>
    /// Receives what VCardParser reads: each property with its value, then each of its parameters.
    /// </summary>
    internal interface IVCardHandler
    {
        void OnProperty(string name, string value);
        void OnParameter(string name, string value);
    }
}
