/*
 * Cipher processor whose algorithm id, when changed, reinitializes the algorithm and then sets the
 * key size matching that id; it also exposes the TeaAlgorithm option, read and written through the
 * TEA variant.
 */
using MelmeTro;
using QuadeRix;
using System.Security.Cryptography;

namespace QuadeRix
{
    internal sealed class TeaSettingsProfile : CipherProcessor
    {
        public TeaSettingsProfile(object sink, object owner)
          : base(sink, owner, 0)
        {
        }

        public void SetAlgorithm(int value)
        {
            // Setting the current id again returns early, so no reinitialization or key size
            // change happens.
            if (this.AlgorithmId() == value)
                return;
            this.AlgorithmId(value);
            this.InitializeAlgorithm();
            this.ApplyKeySize();
        }

        public int GetAlgorithm()
        {
            return this.AlgorithmId();
        }

        protected internal override string ApplyConfigProperty(OptionSet options)
        {
            if (!options.Is("TeaAlgorithm"))
                return base.ApplyConfigProperty(options);
            if (options.IsValueRequest())
                return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)"", (object)this.TeaVariant(), 887, 890);
            // Set requests store the new variant and return an empty string; all other options go
            // to the base class.
            this.SetTeaVariant(options.AsInt());
            return "";
        }

        public void ApplyKeySize()
        {
            int num = this.GetAlgorithm();
            // Ids 1, 5, 6 and 8 get 448, 128, 2048 and 192 bits; id 7 and any other id keep the
            // current key size.
            switch (num)
            {
                case 1:
                    this.KeySize(448);
                    break;
                case 5:
                    this.KeySize(128);
                    break;
                case 6:
                    this.KeySize(2048);
                    break;
                case 8:
                    this.KeySize(192);
                    break;
                case 7:
                    break;
            }
        }
    }
}
