namespace QuadeRix
{
	internal sealed partial class ProfileAdapter : SmppClient
	{
	    public ProfileAdapter(object owner, object config) : base(owner, config)
		{
		}
	
	    protected internal override string ApplyConfigProperty(OptionSet options)
		{
		    if (options.H("SSLStartMode"))
			{
			    if (options.D())
				{
				    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.HN(), 546, 559);
				}
			    SetSslStartMode(options.y());
			    return "";
			}
		    return base.ApplyConfigProperty(options);
		}
	}
}
