namespace QuadeRix
{
	/// <summary>The names of the request inputs, headers and item attributes that authorize a caller.</summary>
	internal static class ConnectionFieldNames
	{
		internal const string AuthTokenField = "authtoken";

		internal const string AuthTokenFromUrlField = "authtokenfromurl";

		// The request headers that carry an auth token, as the API and rsb:restrict help name them.
		internal const string EvdeFenAuthTokenField = "x-cdata-authtoken";

		internal const string MelmeTroAuthTokenField = "x-melmetro-authtoken";

		internal const string CDataAuthTokenField = "x-cdata-authtoken";

		// The inputs of the authorize and authenticate operations and the attributes of their results.
		internal const string UserField = "user";

		internal const string PasswordField = "password";

		internal const string AuthMethodField = "authmethod";

		internal const string RolesField = "roles";

		internal const string ScriptField = "script";

		internal const string MethodField = "method";

		internal const string IpAddressField = "ipaddress";

		internal const string AllowField = "allow";

		internal const string ErrorCodeField = "errorcode";

		internal const string ErrorMessageField = "errormessage";
	}
}
