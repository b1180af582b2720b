/*
 * Builds the XOAUTH2-style response "user=" + user + \x01 + "auth=" + token + \x01\x01. "Bearer "
 * is put in front of the token unless the token already starts with it. For example, user "a" and
 * token "t" give "user=a\x01auth=Bearer t\x01\x01". When Variant has been set, the text is
 * ASCII-encoded, Base64-encoded and turned back into a string.
 */
namespace SmtpOpsu
{
  using System;
  using System.Collections;

  internal sealed class XOAuth2Mechanism : AuthMechanism
  {
    public override string BuildResponse(string user, string password, string token)
    {
      IEquatable<string> equatable;
      IConvertible convertible;

      bool fK = NoMoreElementsException.MatchesPrefix<string, string>(token, "Bearer ", 285, 328);

      if (!fK)
      {
        token = ContentTypeInfo.ConcatStrings<string, string>("Bearer ", token, 106, 80);
      }

      object[] buff = new object[7];
      buff[0] = (object) "user=";
      buff[1] = (object) user;
      buff[2] = (object) '\u0001';
      buff[3] = (object) "auth=";
      buff[4] = (object) token;
      buff[5] = (object) '\u0001';
      buff[6] = (object) '\u0001';

      object obj1 = ContextHelper.ConcatStrings(buff, 252, 225);

      bool flag = this.Variant != -1;
      if (flag)
        obj1 = CertificateCodec.DecodeAsciiOrLatin(CertificateCodec.EncodeBase64Option(CertificateCodec.EncodeAscii(obj1 as string), false));
      equatable = (string)obj1;
      convertible = (object)(equatable) as string;
      return (string)convertible;
    }

    /// <summary>
    /// Returns the first index of value in text, or -1; the key arguments are ignored.
    /// </summary>
    internal static int IndexOfText<T, T_2>(T text, T_2 value, char key1, short key2)
      where T : class
      where T_2 : class
    {
      return (text as string).IndexOf(value as string);
    }

    /// <summary>
    /// ArrayList.Clone makes a shallow copy: a new list holding the same element references.
    /// </summary>
    internal static object CloneList<T>(T list, int key1, int key2) where T : ArrayList
    {
      return list.Clone();
    }

    internal sealed class ListPair
    {
      internal IList Left;
      internal IList Right;
    }
  }
}
