namespace SmtpOpsu
{
    /// <summary>
    /// The values a key factory builds a public or private key from.
    /// </summary>
    internal interface IKeyParameters
    {
    }
}
