/*
 * Maps an AES strength code to key and salt lengths in bytes. They are stored in a CounterPair,
 * with Position as the key length and Limit as the salt length.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using nsoftware.Sys.Internal.Public;

namespace SyleNia
{
  internal sealed class AesKeySettings
  {
    private AppConstants.CounterPair sizes;

    public int GetKeyLength()
    {
      int length = this.sizes.Position;
      return length;
    }

    public int GetSaltLength()
    {
      int length = this.sizes.Limit;
      return length;
    }

    public AesKeySettings(int strength)
    {
      this.sizes = new AppConstants.CounterPair();
      this.sizes.Position = 0;
      this.sizes.Limit = 0;
      // Strengths 1, 2 and 3 give 16-, 24- and 32-byte keys; any other value throws an IOException
      // before Limit is set.
      if (strength == 3)
      {
        this.sizes.Position = 32;
      }
      else if (strength == 2)
      {
        this.sizes.Position = 24;
      }
      else
      {
        if (strength != 1)
          throw new IOException("Unknown level of AES encryption strength.");
        this.sizes.Position = 16;
      }
      // The salt is half the key length: 8, 12 or 16 bytes.
      this.sizes.Limit = this.sizes.Position / 2;
    }

    static AesKeySettings()
    {
      AsnResolverElement.RegisterResolver();
    }

    internal static string GetMemberName<T0>(T0 member, int check1, char check2) where T0 : MemberInfo
    {
      return member.Name;
    }

    internal static CERT_REQUEST_INFO CreateCsr(byte[] request, char check1, int check2)
    {
      return CertMgrLib.SetCSR(request);
    }

    internal static ListView.SelectedListViewItemCollection GetSelectedItems<T0>(T0 listView, short check1, short check2) where T0 : ListView
    {
      return listView.SelectedItems;
    }
  }
}
