/*
 * Decides whether a numeric server kind is supported; kinds 1 and 9 depend on whether the current
 * host reports itself as the desktop server.
 */
namespace QuadeRix
{
	internal sealed class ServerKind
	{
		internal const int KindNine = 9;
		internal const int KindTen = 10;
		internal const int KindFour = 4;
		public const int KindTwelve = 12;
		internal const int KindTwo = 2;
		internal const int KindThree = 3;
		internal const int KindEight = 8;
		internal const int KindOne = 1;
		internal const int KindFive = 5;
		internal const int KindSeven = 7;
		internal const int KindEleven = 11;

		/// <summary>
		/// Returns true only when the context wrapper is an IFileAccessor whose request's
		/// SERVER_SOFTWARE variable matches the desktop server name. Any other wrapper type gives
		/// false.
		/// </summary>
		internal static bool IsDesktopServer()
		{
			object context = ContextFactory.CreateWrapper();
			bool isDesktop;
			bool notDesktop = !(context is IFileAccessor) || !TextHelper2.Matches<string, string>((context as IFileAccessor).CreateRequest().GetServerVariable("SERVER_SOFTWARE"), "MelmeTro Desktop Server", 716, 756);
			if (!notDesktop)
			{
				isDesktop = true;
			}
			else
			{
				isDesktop = false;
			}

			return isDesktop;
		}

		/// <summary>
		/// Kinds 2, 3, 4, 5, 7, 8, 10 and 12 are always supported. Kind 1 is supported only on the
		/// desktop server and kind 9 only off it. Kind 11 and any other value are not supported.
		/// </summary>
		internal static bool IsSupported(int kind)
		{
			bool supported = false;

			switch (kind)
			{
				case 1:
					if (!IsDesktopServer())
					{
						supported = false;
					}
					else
					{
						supported = true;
					}

					break;
				case 2:
					supported = true;
					break;
				case 8:
					supported = true;
					break;
				case 3:
					supported = true;
					break;
				case 4:
					supported = true;
					break;
				case 5:
					supported = true;
					break;
				case 7:
					supported = true;
					break;
				case 10:
					supported = true;
					break;
				case 12:
					supported = true;
					break;
				case 9:
					if (!IsDesktopServer())
					{
						supported = true;
					}
					else
					{
						supported = false;
					}

					break;
				default:
					supported = false;
					break;
			}

			return supported;
		}
	}
}
