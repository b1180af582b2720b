namespace ZalroRex
{
  internal sealed class CertificateSelectorForm : shared30r.CertificateFormBase
  {
    /// <summary>
    /// The base constructor receives true; its meaning is defined in the base form, not here.
    /// </summary>
    public CertificateSelectorForm(shared30r.CertificateInfo certificate) : base(true)
    {
      this.Cert = certificate;
    }

    /// <summary>
    /// Reads and writes go straight through to the base form's F, so the two never disagree.
    /// </summary>
    public shared30r.CertificateInfo Cert
    {
      get
      {
        shared30r.CertificateInfo qi;
        qi = base.F;
        return qi;
      }
      set
      {
        base.F = value;
      }
    }
  }
}
