/*
 * Holds two BER SEQUENCE containers, one of Extension elements and one of SubjectAltName elements.
 * Each checks child types on write and creates its child type on decode. Also holds a nested
 * DateTime holder and two static helpers: a key-selected string comparison and a setter for an
 * IPv6 multicast option's interface index.
 */
namespace QuadeRix
{
  internal sealed class Extensions : ConstructedValue
  {
      internal sealed class TimeValue {
          internal System.DateTime Timestamp;
      }
    public Extensions()
    {
      this.tag = 48;
    }

    public override void WriteTo(BerCodec encB)
    {
      BerCodec berCodec = new BerCodec();
      int index = 0;
      while (index < this.GetChildCount())
      {
        // The type check comes before each write, so a wrong child raises error 222 before
        // anything is added to encB.
        if (!(this.GetChild(index) is Extension))
        {
          throw new ConnectionException(222, "Type validation error in Extensions.");
        }
        ((Extension) this.GetChild(index)).WriteTo(berCodec);
        ++index;
      }
      berCodec.SetDepth(this.tag);
      encB.WriteEncodedValue(berCodec.BuildEncodedValue());
    }

    protected internal override BerElement CreateChild()
    {
      return (BerElement) new Extension();
    }

      /// <summary>The keys select the operation: 22 (their exclusive or) compares the two texts; else the first must contain the second.</summary>
      internal static bool MatchesValue<T0, T1>(T0 text, T1 value, int key1, int key2) where T0 : class where T1 : class
      {
          // Example: key1 5 and key2 19 give 5 ^ 19 = 22, so the texts are compared for equality.
          // Key1 5 with key2 18 gives 23 and falls through to Contains.
          if ((key1 ^ key2) == 22)
          {
              return string.Equals((string)(object)text, (string)(object)value);
          }
          // A null text throws NullReferenceException here and a null value throws
          // ArgumentNullException.
          return ((string)(object)text).Contains((string)(object)value);
      }
  }

  internal sealed class MulticastInterfaceList : ConstructedValue
  {
    public MulticastInterfaceList()
    {
      // Tag 48 (0x30) is the universal SEQUENCE identifier.
      this.tag = 48;
    }

    public override void WriteTo(BerCodec encB)
    {
      BerCodec berCodec = new BerCodec();
      int index = 0;
      while (index < this.GetChildCount())
      {
        if (!(this.GetChild(index) is SubjectAltName))
        {
          throw new ConnectionException(222, "Type validation error in Extensions.");
        }
        ((SubjectAltName) this.GetChild(index)).WriteTo(berCodec);
        ++index;
      }
      berCodec.SetDepth(this.tag);
      encB.WriteEncodedValue(berCodec.BuildEncodedValue());
    }

    protected internal override BerElement CreateChild()
    {
      // Each decoded member starts as an empty SubjectAltName.
      return (BerElement) new SubjectAltName();
    }
    /// <summary>
    /// The option object passed in is changed in place.
    /// </summary>
    internal static void SetInterfaceIndex(System.Net.Sockets.IPv6MulticastOption option, long index, int key1, char key2) { option.InterfaceIndex = index; }
  }
}
