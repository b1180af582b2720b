namespace SmtpOpsu
{
    /// <summary>
    /// A public key, as key factories create it and certificate stores hand it out.
    /// </summary>
    internal interface IKeyHandle : IEncodableKey
    {
    }
}
