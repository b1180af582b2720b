/*
 * Fills the context's "_input" item from the parameters the reader reports and returns it. Each
 * non-null name gets its first value under the name itself and any later values under a key that
 * JoinPaths builds from the name and "#". A name with no values is stored as an empty string.
 */
namespace QuadeRix
{
    internal sealed class InputItemBuilder : IItemFactory
    {
        public ChannelInfo ReadSoapInput(ScriptContext a, IFileInfoReader b)
        {
            ChannelInfo input = (ChannelInfo)a.GetOrCreateItem("_input");
            input.RemoveAttribute("*");
            string[] names = (string[])b.GetAllParameterNames();

            for (int f = 0; f < names.Length; f++)
            {
                string name = names[f];

                // Null entries in the name list are skipped and never stored.
                if (name == null)
                {
                    continue;
                }

                string[] values = (string[])b.GetParameterValues(name);

                if (values.Length == 0)
                {
                    input.TrySetAttribute(name, "");
                }
                else
                {
                    for (int j = 0; j < values.Length; j++)
                    {
                        if (j == 0)
                        {
                            input.TrySetAttribute(name, values[j]);
                        }
                        else
                        {
                            input.TrySetAttribute((string)PathAndCryptoSupport.JoinPaths(name, "#", 156, 187), values[j]);
                        }
                    }
                }
            }

            return input;
        }

        public InputItemBuilder()
        {
        }
    }
}
