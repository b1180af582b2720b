namespace ZalroRex
{
  internal sealed class CertificateSelectorForm : SyleNia.CertificateSelectorForm2
  {
    /// <summary>
    /// The base constructor receives true; its meaning is defined in the base form, not here.
    /// </summary>
    public CertificateSelectorForm(QuadeRix.CertificateRecord certificate) : base(true)
    {
      this.Cert = certificate;
    }

    /// <summary>
    /// Reads and writes go straight through to the base form's SelectedEntry, so the two never disagree.
    /// </summary>
    public QuadeRix.CertificateRecord Cert
    {
      get
      {
        QuadeRix.CertificateRecord qi;
        qi = base.SelectedEntry;
        return qi;
      }
      set
      {
        base.SelectedEntry = value;
      }
    }
  }
}
