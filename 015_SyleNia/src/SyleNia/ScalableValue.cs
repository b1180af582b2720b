/*
 * Extends BitSieve with an integer Factor that starts at 1, and ToString renders the base value
 * together with Factor through BigNumber. Each Multiply method compares Factor either with the
 * argument's Factor or with 1. Depending on that comparison, it either calls the inherited IQ with
 * the argument or multiplies Factor by the inherited Ia result. The static members wrap
 * CryptDecodeObject and Form.ShowDialog.
 */
namespace SyleNia
{
    using System.Windows.Forms;

    internal sealed class ScalableValue : BitSieve
    {
        internal int Factor = 1;
        internal ScalableValue()
        {
        }
        internal ScalableValue(int A_0) : base(A_0)
        {
        }
        internal ScalableValue(BitSieve A_0) : base(A_0)
        {
        }
        internal void MultiplyIfEqual(ScalableValue A_0)
        {
            // Equal factors call IQ. For example, Factor 2 against 3 multiplies Factor by Ia
            // instead.
            bool flag = !(this.Factor == A_0.Factor);
            if (!flag)
            {
                this.IQ(A_0);
            }
            else
            {
                this.Factor *= base.Ia(A_0);
            }
        }
        internal void MultiplyIfUnit(BitSieve A_0)
        {
            // A Factor of 1 calls IQ, and any other Factor is multiplied.
            bool flag = !(this.Factor == 1);
            if (!flag)
            {
                this.IQ(A_0);
            }
            else
            {
                this.Factor *= base.Ia(A_0);
            }
        }
        internal void MultiplyIfNotEqual(ScalableValue A_0)
        {
            // The branches here are the reverse of MultiplyIfEqual: equal factors multiply and
            // unequal ones call IQ.
            bool flag = !(this.Factor == A_0.Factor);
            if (!flag)
            {
                this.Factor *= base.Ia(A_0);
            }
            else
            {
                this.IQ(A_0);
            }
        }
        internal void MultiplyAndReset(BitSieve A_0)
        {
            bool flag = !(this.Factor == 1);
            if (!flag)
            {
                this.Factor *= base.Ia(A_0);
            }
            else
            {
                this.IQ(A_0);
            }
            // This check runs after either branch, so a zero alh overrides whatever Factor was
            // just computed and sets it back to 1.
            flag = !((base.alh == 0));
            if (!flag)
            {
                this.Factor = 1;
            }
        }
        public override string ToString()
        {
            return new BigNumber(this, this.Factor).ToString();
        }
        /// <summary>
        /// The two short parameters play no part. outputLength is passed by ref so
        /// CryptDecodeObject can write back the length.
        /// </summary>
        internal static bool DecodeObject(int encodingType, int structType, byte[] encoded, int encodedLength, int flags, byte[] output, ref int outputLength, short key1, short key2)
        {
            return nsoftware.Sys.Internal.Public.WinSSL.CryptDecodeObject(encodingType, structType, encoded, encodedLength, flags, output, ref outputLength);
        }
        /// <summary>
        /// Shows the form modally over owner and returns the button result the dialog closed with.
        /// </summary>
        internal static DialogResult ShowDialog<T0, T1>(T1 form, T0 owner, char key1, char key2) where T0 : IWin32Window where T1 : Form
        {
            return form.ShowDialog(owner);
        }
    }
}
