/*
 * Builds the encrypting transform over 8-byte blocks with a 52-entry schedule from ExpandKey for
 * every mode. ProcessRound runs IdeaCipher.ProcessBlock on Register. CompleteApplicationRequest
 * forwards to HttpApplication.CompleteRequest.
 */
using System;
using System.Security.Cryptography;
using System.Web;

namespace AS2Connector34y
{
   internal sealed class IdeaEncryptor : BlockCipherEngine
   {
      internal IdeaEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
          : base(iv, 8, 8, mode, padding)
      {
         this.TableData = new System.UInt16[52];
         IdeaCipher.ExpandKey(key, this.TableData);
         ReuseAllowed = true;
         MultiBlockAllowed = true;
      }
      /// <summary>
      ///   Transforms the block.
      /// </summary>
      protected override void ProcessRound()
      {
         IdeaCipher.ProcessBlock(this.Register, this.TableData);
      }
      /// <summary>
      /// Both tag and flag are ignored.
      /// </summary>
      internal static void CompleteApplicationRequest<T0>(T0 application, short tag, char flag) where T0 : HttpApplication
      {
         application.CompleteRequest();
      }
      internal sealed class NativeHandle
      {
         internal nint Value;
      }
   }
}
