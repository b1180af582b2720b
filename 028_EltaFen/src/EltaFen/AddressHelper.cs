/*
 * Builds identifier strings from a connection, and completes a user name with the domain part of a
 * mailbox string; neither method keeps any state.
 */
using System;
using System.Web;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Management;

namespace EltaFen
{
  internal sealed class AddressHelper
  {
    public static string BuildUniqueId(ConnectionBase connection)
    {
      string prefix = RandomAccessFile.ConcatStrings<object, object>("", HtmlFeedFormatter.ComputeHash<object>(connection, 865, '́'), 'Ƶ', 411) as string;
      long seed = ArrayCopier.E() + HtmlFeedFormatter.ComputeHash<object>(prefix, 496, 'ǐ');
      // The id comes from the prefix joined to the numeric seed, run through
      // TransformTextComparable twice, the inner call first.
      return CertificateCodec.TransformTextComparable(8, CertificateCodec.TransformTextComparable(6, prefix + seed));
    }

    public static string ExtractAddress(string user, string mailbox)
    {
      // Keeps only the text between '<' and the next '>', or all text after '<' when no '>'
      // follows; for "N <ab>", num is 3 and '>' is at 5, leaving "ab".
      if (mailbox.IndexOf('<') >= 0)
      {
        int num = mailbox.IndexOf('<') + 1;
        if (num > 0)
        {
          int num2 = mailbox.IndexOf('>', num);
          if (num2 > num)
          {
            mailbox = mailbox.Substring(num, num2 - num);
          }
          else
          {
            mailbox = mailbox.Substring(num);
          }
        }
      }
      // A user already holding '@' comes back unchanged; otherwise the mailbox's '@' suffix, or
      // '@' plus the whole mailbox, is appended unless user already contains it.
      if (user.IndexOf('@') < 0)
      {
        int num3 = mailbox.IndexOf('@');
        if (num3 > 0)
        {
          mailbox = mailbox.Substring(num3);
        }
        else
        {
          mailbox = "@" + mailbox;
        }
        if (user.IndexOf(mailbox) < 0)
        {
          user = user + mailbox;
        }
      }
      return user as string;
    }
  }
}
