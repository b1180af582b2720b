/*
 * Answers feature checks from a fixed table of numeric codes, some of which depend on whether the
 * server identifies itself as the desktop server.
 */
using System;

namespace App.Metadata
{
	sealed class ServerGate
	{
        
		/// <summary>
		/// True only when AppContext.Nu returns an object and the SERVER_SOFTWARE string obtained
		/// through it starts with the desktop-server prefix.
		/// </summary>
		internal static bool IsDesktopServer()
		{
            ServerPath Data = AppContext.Nu();
            if ((Data != null) && (Data.u().c("SERVER_SOFTWARE").StartsWith("MelmeTro Desktop Server")))
            {
                return true;
            }
            else
            {
                return false;
            }
		}

		/// <summary>
		/// Code 1 is on everywhere except the desktop server, and code 9 only on it. Codes 2, 3, 4,
		/// 5, 7, 8, 10 and 12 are always on, and every other code, including 0, 6 and 11, is off.
		/// </summary>
		internal static bool IsEnabledFor(int feature)
		{
            bool ret = false;
            switch (feature)
            {
                case 1:
                    if (IsDesktopServer() == true)
                        ret = false;
                    else
                        ret = true;
                    break;
                case 2:
                    ret = true;
                    break;
                case 8:
                    ret = true;
                    break;
                case 3:
                    ret = true;
                    break;
                case 4:
                    ret = true;
                    break;
                case 5:
                    ret = true;
                    break;
                case 7:
                    ret = true;
                    break;
                case 10:
                    ret = true;
                    break;
                case 12:
                    ret = true;
                    break;
                case 9:
                    if (IsDesktopServer() == true)
                        ret = true;
                    else
                        ret = false;
                    break;
                default:
                    ret = false;
                    break;
            }
            return ret;
		}
	}
}
