/*
 * Opens a certificate store through a platform call with the given number and name and returns its
 * handle. When the call yields a zero handle, it throws HttpOpsException with the formatted system
 * error text.
 */
#define TRIAL
#define STANDARD
using System;
using nsoftware.Sys.Internal.Public;

namespace HttpOpsl {
    sealed class CertificateStore2 {
        internal static IntPtr OpenStore(int a, string c) {
            var Functions_nvk = WindowUpdateFrame.OpenCertificateStore(10, 0, IntPtr.Zero, a, c, 523, 'ɶ');
            if(StreamBuffer.AreHandlesEqual(Functions_nvk, IntPtr.Zero, '˘', 'ˇ'))
            {
                var Functions_i = FeedbackTransformBase.JoinParts("Cannot open certificate store: ", ContentInfoSet.FormatSystemError(515, 550), 'ɒ', 589);
                throw new HttpOpsException(271, (string)Functions_i);
            }

            var Functions_qb = Functions_nvk;
            return Functions_qb;
        }
    }
}
