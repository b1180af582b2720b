namespace FenreNix
{
	/// <summary>
	/// The app server's default ports, used where its settings file names none.
	/// </summary>
	internal static class ServiceSettings
	{
		public static int GetDefaultPort() {
			return 8181;
		}

		public static int GetAlternatePort() {
			return 8282;
		}
	}
}
