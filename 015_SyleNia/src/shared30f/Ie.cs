/*
 * Forward 8-byte block transform: the constructor fills a 32-word schedule from the key with IG.B,
 * and x() applies IG.E to K so IQ's modes run on it. The two static helpers set a WebRequest
 * method and add a template definition to a group.
 */
using System.Net;
using System.Web.UI.Design;

namespace shared30f {
   internal sealed partial class Ie : IQ {
      internal Ie(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding) {
         uint[] schedule = new uint[32];
         s = schedule;
         IG.B(key, 0, s);
         F = true;
         k = true;
      }

      protected override void x() {
         IG.E(K, s);
      }

      internal static void SetMethod<T0, T1>(T0 request, T1 method, short seed, short check) where T0 : WebRequest where T1 : class {
         request.Method = (string)(object)method;
      }

      internal static void AddTemplateDefinition<T0, T1>(T0 group, T1 definition, int seed, char check) where T0 : TemplateGroup where T1 : TemplateDefinition {
         group.AddTemplateDefinition(definition);
      }
   }
}
