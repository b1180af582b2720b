using System;
using System.Text;
using FenreNix;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part014Tests
    {
        private static string Hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", "");
        }

        // The PKCS #12 key and IV of password "smeg" with salt 0A58CF64530D823F, one round.
        [Fact]
        public void Pkcs12KeyGeneratorGivesTheKnownKeyAndIv()
        {
            Pkcs12KeyGenerator generator = new Pkcs12KeyGenerator();
            generator.SetSalt(new byte[] { 0x0A, 0x58, 0xCF, 0x64, 0x53, 0x0D, 0x82, 0x3F });
            generator.SetHashName("SHA1");
            generator.SetPassword("smeg");
            Assert.Equal("8AAAE6297B6CB04642AB5B077851284EB7128F1A2A7FBCA3", Hex(generator.DeriveKey(1, 24)));
            Assert.Equal("79993DFE048D3B76", Hex(generator.DeriveIV(1, 8)));
        }

        // An encrypted PEM key's 3DES key: MD5(password, salt) then MD5(that, password, salt).
        [Fact]
        public void PasswordDerivationChainsMd5OverPasswordAndSalt()
        {
            byte[] salt = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            byte[] key = new byte[24];
            PasswordDerivation derivation = new PasswordDerivation();
            derivation.SetPassword("secret");
            derivation.SetSalt(salt);
            derivation.DeriveWithAffixes(0, key, null, false);

            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] password = Encoding.ASCII.GetBytes("secret");
                byte[] first = md5.ComputeHash(Concat(password, salt, 8));
                byte[] second = md5.ComputeHash(Concat(Concat(first, password, password.Length), salt, 8));
                Assert.Equal(Hex(first) + Hex(second).Substring(0, 16), Hex(key));
            }
        }

        private static byte[] Concat(byte[] head, byte[] tail, int tailLength)
        {
            byte[] result = new byte[head.Length + tailLength];
            Array.Copy(head, result, head.Length);
            Array.Copy(tail, 0, result, head.Length, tailLength);
            return result;
        }

        // BitSieve takes a candidate's remainder by each small prime from Stepper.f.
        [Fact]
        public void StepperDividesByAWordAndKeepsTheRemainder()
        {
            BigIntegerWrapper candidate = new BigIntegerWrapper("123456789012345678901234567890");
            Stepper work = new Stepper();
            Stepper quotient = new Stepper();
            work.C(candidate.k);
            work.f(97, quotient);
            Assert.Equal(52, work.aqy[work.T]);
            Assert.Equal("1272750402189130710322005854", new BigIntegerWrapper(quotient, 1).ToString());
        }
    }
}
