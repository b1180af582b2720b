/*
 * Inflater that hands decoding to a decoder object built over the buffered bit input and copies
 * its output into the output window. TryDecodeChunk works as a state machine: state 0 waits for at
 * least one input byte and builds the wrapper and decoder, state 1 decodes, state 14 from
 * OnStreamEndedEarly reports completion once and moves to state 7, which stays final. SetInput
 * must run before the first decode for its value to reach the wrapper.
 */
using nsoftware.Sys.Internal.Public;
using System;
using System.ServiceProcess;
using System.Text;
namespace SyleNia
{
 internal sealed class InflateStream2: Inflater
 {
    protected internal const int StateReady = 1;
    protected internal const int StateReset = 14;
    /// <summary>
    /// Key holds the decoder, Value the object given to SetInput, and Owner the wrapper around
    /// bitInput.
    /// </summary>
    private WrapperCodec.KeyEntry entry;
    static InflateStream2()
    {
      AsnResolverElement.RegisterResolver();
    }
    public InflateStream2(): base()
    {
      qw decoder;
      decoder = null;
      entry.Key = decoder;
      CharLookupB input;
      input = null;
      entry.Value = input;
      ConnectionWrapper wrapper;
      wrapper = null;
      entry.Owner = wrapper;
    }
    /// <summary>
    /// Returns true when decoding has ended, and false when more input or more output space is
    /// needed.
    /// </summary>
    protected internal override bool TryDecodeChunk()
    {
      int symbol;
      try
      {
        switch (state)
        {
          case 0:
          {
            if (bitInput.GetAvailableBytes() < 1)
              return false;
            entry.Owner = new ConnectionWrapper(bitInput, entry.Value);
            entry.Key = new qw((ByteStream) entry.Owner);
            entry.Key.UD();
            state = StateReady;
            break;
          }
          case StateReady:
          {
            break;
          }
          case StateReset:
          {
            state = 7;
            return true;
          }
          case 7:
          {
            return false;
          }
          default:
            throw new SslChainException(199, "End of case statement!");
        }
        while (outputWindow.GetRemaining() > 0)
        {
          // A -1 marks the end of data; any other value is written as one byte, and a full window
          // returns false so the caller can drain it.
          symbol = entry.Key.J();
          if (symbol == -1)
          {
            state = 7;
            return true;
          }
          outputWindow.WriteByte(symbol);
        }
        return false;
      }
      catch (SslChainException ex)
      {
        // Code 130 means input ran out; state is kept, so the next call carries on.
        if (ex.GetCode() == 130)
          return false;
        throw;
      }
      catch (Exception)
      {
        throw new SslChainException(104, "Error decoding compressed data.");
      }
    }
    public override void OnStreamEndedEarly()
    {
      state = InflateStream2.StateReset;
    }
    public void SetInput(CharLookupB input)
    {
      entry.Value = input;
    }
    static internal Encoding GetEncodingByName<T0>(T0 name, char key1, int key2) where T0: class
    {
      // name must be a string at run time, otherwise the cast throws.
      return Encoding.GetEncoding((string) (object) name);
    }
    static internal void ConfigureService<T0, T1>(T1 installer, T0 name, char key1, short key2) where T0: class where T1: ServiceInstaller
    {
      installer.DisplayName = (string) (object) name;
    }
 }
}
