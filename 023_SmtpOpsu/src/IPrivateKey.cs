namespace SmtpOpsu
{
    /// <summary>
    /// A private key, as key factories create it and certificate stores hand it out.
    /// </summary>
    internal interface IPrivateKey : IEncodableKey
    {
    }
}
