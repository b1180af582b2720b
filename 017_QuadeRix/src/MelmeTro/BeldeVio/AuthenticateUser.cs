namespace MelmeTro.BeldeVio
{
	using System.Net;
	using System.Security.Principal;
	using MelmeTro.Formatters;
	using QuadeRix;

	/// <summary>
	/// RSB Operation for authentication a user programmatically.
	/// <overview>This operation provides a way for a feed to authenticate a user against MelmeTro's
	/// status store.</overview>
	/// </summary>
	public class AuthenticateUser: RSBOperation
	{
		public string Info()
		{
			return	"<rsb:info desc='This authenticates a given user in the request.'>" +
				ProfileHelper.RsbNamespaceDecl +
				"<input name='username' desc='The user name to authenticate.' required='true' />" +
				"<input name='password' desc='The user password to authenticate.' required='true' />" +
				"</rsb:info>";
		}

		public void Exec( RSBContext ctx )
		{
			// The name and password are passed as given. A failed check throws instead of
			// returning, so the caller cannot carry on unauthenticated.
			if( AlgorithmWithParameters.ValidateCredentials( ctx.GetInput("username"), ctx.GetInput("password") ) )
			{
				HttpListenerBasicIdentity basicIdentity = new HttpListenerBasicIdentity( ctx.GetInput("username"), ctx.GetInput("password") );
				// The principal is created with no roles, so any role check against it fails.
				GenericPrincipal genericPrincipal = new GenericPrincipal( basicIdentity, new string[] {} );
				isuserinrole.setCurrentPrincipal( ContextProvider.GetHttpContext(), genericPrincipal );
			}
			else
			{	
				throw new RSBException("rsbAuthenticateUser",
					"User credentials were not validated." );
			}
		}

	}
}
