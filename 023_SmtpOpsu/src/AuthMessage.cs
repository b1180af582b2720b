namespace SmtpOpsu
{
	internal sealed class AuthMessage : AsnElement
	{
		
		internal VersionNumber Identity = new VersionNumber();
		
		internal OptionalRdnSequence Domain = new OptionalRdnSequence();
		
		internal PublicKeyInfo Scope = new PublicKeyInfo();
		
		internal SetOfAttributeValues Token = new SetOfAttributeValues();
		public AuthMessage()
		{
			ExpectedTag = 48;
			Token.ExpectedTag = 160;
		}
		public override void Encode(Asn1Codec codec)
		{
			Asn1Codec inner = new Asn1Codec();
			Identity.Encode(inner);
			Domain.Encode(inner);
			Scope.Encode(inner);
			Token.Encode(inner);
			inner.SetIdentifier(ExpectedTag);
			codec.WriteEncoded(inner.BuildEncoding());
		}
		protected internal override int Decode(byte[] data, int offset)
		{
			offset = Identity.ReadFrom(data, offset);
			int result;
			bool ok = Identity.IsComplete;
			if (!ok)
			{
				result = offset;
			}
			else
			{
				offset = Domain.ReadFrom(data, offset);
				ok = Domain.IsComplete;
				if (!ok)
				{
					result = offset;
				}
				else
				{
					offset = Scope.ReadFrom(data, offset);
					ok = Scope.IsComplete;
					if (!ok)
					{
						result = offset;
					}
					else
					{
						offset = Token.ReadFrom(data, offset);
						ok = Token.IsComplete;
						if (!ok)
						{
							result = offset;
						}
						else
						{
							offset = this.SkipEndOfContent(data, offset);
							result = offset;
						}
					}
				}
			}
			return result;
		}
		internal sealed class ConnectionSettings
		{
			internal bool IsEnabled;
			
			internal object State;
			
			internal int Port;
			
			internal PacketBuffer Host;
			
			internal bool UseTls;
			
			internal Certificate Credential;
			
			internal CacheEntry ReadTimeout;
			
			internal bool IsConnected;
			
			internal bool IsSecure;
			
			internal EntryCache Proxy;
			
			internal PacketBuffer Server;
			
			internal byte[] Payload;
			
			internal bool IsBuffered;
			
			internal string UserName;
			
			internal bool IsAuthenticated;
			
			internal string Password;
			
			internal bool IsClosed;
			
			internal string Realm;
			
			internal string Location;
			
			internal ExtendedArrayList Filter;
			
			internal ExtendedArrayList Ordering;
			
			internal LogWriter Options;
			internal ConnectionSettings()
			{
			}
		}
	}
}
