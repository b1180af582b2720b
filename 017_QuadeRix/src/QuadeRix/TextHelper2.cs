using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.UI;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Xml.Xsl;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using MelmeTro;
using MelmeTro.src;
using MelmeTro.ExcelportOps;
using Microsoft.Win32;
using nsoftware.Sys.Internal.Public;
using MelmeTro.BeldeVio;
using MelmeTro.ScpportOps;
using System.Timers;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Web.Configuration;
using System.Net.Configuration;
using System.Windows;
using MelmeTro.includes;
namespace QuadeRix
{
  internal sealed class TextHelper2
  {
    public string PrimaryText;

    public string SecondaryText;

    public TextHelper2()
    {
    }

    /// <summary>
    /// The mode is (check ^ seed) - 55. A result of 0 compares with Equals, 1 uses StartsWith, and
    /// anything else returns false. Both arguments are cast to string, so a null a throws.
    /// </summary>
    internal static bool Matches<T0, T1>(T0 a, T1 b, short seed, int check) where T0 : class where T1 : class
    {
      switch ((check ^ seed) - 55)
      {
        case 0:
          return ((string)(object)a).Equals((string)(object)b);
        case 1:
          return ((string)(object)a).StartsWith((string)(object)b);
        default:
          return false;
      }
    }

    /// <summary>
    /// seed and check are ignored. This is a plain Random.Next call.
    /// </summary>
    internal static int NextRandom<T0>(T0 random, int seed, int check) where T0 : System.Random
    {
      return random.Next();
    }

    internal static void SetReferer<T0, T1>(T0 request, T1 referer, short seed, int check) where T0 : System.Net.HttpWebRequest where T1 : class
    {
      request.Referer = (string)(object)referer;
    }

      /// <summary>The keys select the test: 56 (their exclusive or) for a prefix, else anywhere in the text.</summary>
      internal static bool Contains2<T0, T1>(T0 text, T1 value, int key1, int key2) where T0 : class where T1 : class
      {
          if ((key1 ^ key2) == 56)
          {
              return ((string)(object)text).StartsWith((string)(object)value);
          }
          return ((string)(object)text).Contains((string)(object)value);
      }
  }
}
