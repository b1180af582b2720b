/*
 * ProfileAdapter, an SmppClient, handles the SSLStartMode configuration key itself: a value
 * request returns a string built from HN(), otherwise the integer is applied. Every other key goes
 * to the base.
 */
namespace QuadeRix
{
	internal sealed partial class ProfileAdapter : SmppClient
	{
	    public ProfileAdapter(object owner, object config) : base(owner, config)
		{
		}
	
	    protected internal override string ApplyConfigProperty(OptionSet options)
		{
		    if (options.Is("SSLStartMode"))
			{
			    if (options.IsValueRequest())
				{
				    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.HN(), 546, 559);
				}
			    SetSslStartMode(options.AsInt());
			    return "";
			}
		    return base.ApplyConfigProperty(options);
		}
	}
}
