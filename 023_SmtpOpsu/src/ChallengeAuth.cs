/*
 * Builds a response that joins token, user and password with NUL characters between them. When
 * Variant has been set, the joined text is passed through a transform selected by Variant.
 */
namespace SmtpOpsu
{
  using System;

  internal sealed class ChallengeAuth : AuthMechanism
  {
    public override string BuildResponse(string user, string password, string token)
    {
      object[] buff = new object[5];
      buff[0] = (object) token;
      buff[1] = (object) '\0';
      buff[2] = (object) user;
      buff[3] = (object) '\0';
      buff[4] = (object) password;

      object result = ContextHelper.ConcatStrings(buff, 774, 795);

      // -1 is the constructor default, so the joined text is returned unchanged.
      if (this.Variant != -1)
        result = CertificateCodec.TransformTextToString(this.Variant, result as string);

      IEquatable<string> local = (string) result;

      return local as string;
    }
  }
}
