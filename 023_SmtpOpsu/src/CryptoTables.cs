/*
 * Lazily builds shared precomputed curve data for CurveScalarMultiplier: a 448-entry list of
 * successive doublings of the base point, a 64-entry affine table built with sizes 8, 4 and 14,
 * and the word array kept in Words. Each Ensure method uses double-checked locking on its own lock
 * object, so concurrent callers build each structure once. EnsureInitialized must run before
 * BuildEntries or BuildTable, because both copy from the base point forms it fills. BuildTable
 * also creates Parameters if it is missing.
 */
using System.Security.Cryptography;

namespace SmtpOpsu
{
  internal sealed class CryptoTables
  {
    public static RoundingHolder[] Table = null;
    public static DirectoryEntry Parameters = null;

    private static ChannelPair basePair = new ChannelPair();

    private static CultureHolder basePrecomputed = new CultureHolder();

    private static CertChainHolder baseExtended = new CertChainHolder();

    private static uint[] polynomialWords = new uint[7] { 1420278541u, 3699850605u, 1916432554u, 3734191501u, 1361693039u, 1001465014u, 2201345046u };

    private static bool initialized = false;

    public static uint[] Words;

    private static object initLock = new object();
    private static object tableLock = new object();
    private static object entriesLock = new object();

    public static int Width;

    public static int Height;

    public static int Depth;

    public static CultureHolder[] Entries;

    public static void EnsureInitialized()
    {
      // Checked outside the lock for speed and again inside, so a thread that waited does not redo
      // the conversion.
      if (!CryptoTables.initialized)
      {
        lock (initLock)
        {
          if (!CryptoTables.initialized)
          {
            // Order matters: the base point is loaded first, then converted to precomputed form,
            // then from that to extended form.
            CurveScalarMultiplier.LoadBasePoint(CryptoTables.basePair);
            CurveScalarMultiplier.ToPrecomputed(ref CryptoTables.basePrecomputed, CryptoTables.basePair);
            CurveScalarMultiplier.ToExtended(ref CryptoTables.baseExtended, CryptoTables.basePrecomputed);
            CryptoTables.initialized = true;
          }
        }
      }
    }

    public static void EnsureTable()
    {
      if (CryptoTables.Table == null || CryptoTables.Table.Length == 0)
      {
        lock (tableLock)
        {
          if (CryptoTables.Table == null || CryptoTables.Table.Length == 0)
          {
            // 8 * 4 * 14 = 448, which meets the 446 minimum that BuildTable demands; the three
            // sizes are stored alongside the table.
            CryptoTables.Width = 8;
            CryptoTables.Height = 4;
            CryptoTables.Depth = 14;
            CryptoTables.Table = CryptoTables.BuildTable(CryptoTables.Width, CryptoTables.Height, CryptoTables.Depth);
          }
        }
      }
    }

    public static void EnsureEntries()
    {
      if (CryptoTables.Entries == null || CryptoTables.Entries.Length == 0)
      {
        lock (entriesLock)
        {
          if (CryptoTables.Entries == null || CryptoTables.Entries.Length == 0)
            CryptoTables.Entries = CryptoTables.BuildEntries();
        }
      }
    }

    public static CultureHolder[] BuildEntries()
    {
      // Returns the existing list when it is already built, so a direct call outside EnsureEntries
      // does not rebuild it.
      if (CryptoTables.Entries != null && CryptoTables.Entries.Length != 0)
        return CryptoTables.Entries;
      CultureHolder oy2 = new CultureHolder();
      CurveScalarMultiplier.CopyPrecomputed(ref oy2, CryptoTables.basePrecomputed);
      CultureHolder[] oyArray1 = new CultureHolder[448];
      for (int index = 0; index < oyArray1.Length; ++index)
        oyArray1[index] = new CultureHolder();
      CurveScalarMultiplier.CopyPrecomputed(ref oyArray1[0], oy2);
      // Each step doubles the running point, so entry i holds the base point doubled i times, that
      // is 2^i times it.
      for (int index = 1; index <= oyArray1.Length - 1; ++index)
      {
        CurveScalarMultiplier.DoublePrecomputed(oy2);
        CurveScalarMultiplier.CopyPrecomputed(ref oyArray1[index], oy2);
      }
      return oyArray1;
    }

    private static RoundingHolder[] BuildTable(int psz, int sz, int h)
    {
      // Rejects any size below 1 and any product below 446 by returning null rather than throwing.
      if (psz < 1 || sz < 1 || (h < 1 || psz * sz * h < 446))
        return (RoundingHolder[]) null;
      CertChainHolder ol = new CertChainHolder();
      CertChainHolder beta = new CertChainHolder();
      NumberParser nu = new NumberParser();
      ProtocolVersion xi = new ProtocolVersion();
      if (CryptoTables.Parameters == null)
        CryptoTables.EnsureParameters();
      CurveScalarMultiplier.CopyExtended(ref ol, CryptoTables.baseExtended);
      NumberParser[] nuArray = new NumberParser[sz - 1];
      for (int index = 0; index < nuArray.Length; ++index)
        nuArray[index] = new NumberParser();
      // Precedence makes this psz << (sz - 1); with 8 and 4 that is 8 << 3 = 64 slots, 8 for each
      // outer group.
      ProtocolVersion[] omArray = new ProtocolVersion[psz << sz - 1];
      ProtocolVersion[] xiArray = new ProtocolVersion[psz << sz - 1];
      RoundingHolder[] oaArray = new RoundingHolder[psz << sz - 1];
      for (int index = 0; index < oaArray.Length; ++index)
        oaArray[index] = new RoundingHolder();
      for (int index = 0; index < omArray.Length; ++index)
      {
        omArray[index] = new ProtocolVersion();
        xiArray[index] = new ProtocolVersion();
      }
      uint[] w1 = new uint[28];
      // With 448 bits this is 448 / 32 + 1 = 15 words; fewer than 14 would be too short for the
      // 14-word copy below.
      int length = psz * sz * h / 32 + 1;
      if (length < 14)
        throw new CryptographicException("Should not happen.");
      uint[] w2 = new uint[length];
      for (int index = 0; index < length; ++index)
        w2[index] = uint.MaxValue;
      // Adds one at bit 448 % 32 of the top word; for 448 that is bit 0, so the all-ones top word
      // wraps to 0.
      w2[length - 1] = (uint) ((int) w2[length - 1] + (1 << psz * sz * h % 32));
      CurveScalarMultiplier.ReduceWords(ref w2, length, 0U, CryptoTables.Parameters);
      // The low bit of the reduced value picks which 14-word half of w1 receives it: odd puts it
      // at 14..27 and leaves 0..13 for CombineWords, even does the reverse.
      int proc = 14 * ((int) w2[0] & 1);
      int dst = 14 * (~(int) w2[0] & 1);
      for (int index3 = 0; index3 <= 13; ++index3)
        w1[proc + index3] = w2[index3];
      CurveScalarMultiplier.CombineWords(ref w1, dst, w2, 14, CryptoTables.Parameters.EntryPath, CryptoTables.Parameters.EntryLevel, -1);
      if (CryptoTables.Parameters.EntryCode != 0U)
      {
        int index4 = dst + CryptoTables.Parameters.EntryFlags - 1;
        w1[index4] = (uint) ((long) w1[index4] + (long) (1 << (int) CryptoTables.Parameters.EntryCode));
      }
      CryptoTables.Words = w1;
      for (int x = 0; x < psz; ++x)
      {
        for (int index3 = 0; index3 < sz; ++index3)
        {
          // On the first column beta restarts from ol; later columns add the cached copy of ol
          // into it.
          if (index3 > 0)
          {
            CurveScalarMultiplier.ToCached(ref nu, ol);
            CurveScalarMultiplier.AddCached(ref beta, nu);
          }
          else
            CurveScalarMultiplier.CopyExtended(ref beta, ol);
          // On the last column of the last group no further doubling is needed, so the loop stops
          // before advancing ol.
          if (index3 == sz - 1 && x == psz - 1)
            break;
          CurveScalarMultiplier.DoubleExtended(ol);
          if (index3 < sz - 1)
            CurveScalarMultiplier.ToCached(ref nuArray[index3], ol);
          // Together with the doubling above, ol is doubled h times per column, 14 times with the
          // default sizes.
          for (int index7 = 0; index7 <= h - 2; ++index7)
            CurveScalarMultiplier.DoubleExtended(ol);
        }
        for (int index3 = 0; ; ++index3)
        {
          // Walks the 2^(sz-1) slots of group x in Gray code order, so consecutive slots differ by
          // one bit and beta changes by one cached point per step. Slot = (((x + 1) << (sz - 1)) -
          // 1) XOR gray; with x = 0 and sz = 4, gray 0 lands in slot 7 and gray 1 in slot 6.
          int num2 = index3 ^ index3 >> 1;
          int length2 = ((x + 1 << sz - 1) - 1) ^ num2;
          CurveScalarMultiplier.ToCached(ref nu, beta);
          CurveScalarMultiplier.ToAffine(ref oaArray[length2], nu.ParserState);
          CurveScalarMultiplier.CopyFrom(ref omArray[length2], nu.ParserVersion);
          if (index3 >= (1 << sz - 1) - 1)
            break;
          // XOR of consecutive Gray codes has exactly one bit set; the loop below turns it into
          // that bit's position.
          int num3 = index3 + 1 ^ (index3 + 1 >> 1) ^ num2;
          int index7 = 0;
          while (num3 > 1)
          {
            num3 >>= 1;
            ++index7;
          }
          // If that bit was set in the previous Gray code, beta gains the cached point for it,
          // otherwise beta loses it.
          if ((num2 & 1 << index7) > 0)
            CurveScalarMultiplier.AddCached(ref beta, nuArray[index7]);
          else
            CurveScalarMultiplier.SubtractCached(ref beta, nuArray[index7]);
        }
      }
      // One batch inversion covers every stored value; then each of the three coordinates is
      // multiplied by its slot's inverse and frozen in place.
      CurveScalarMultiplier.InvertBatch(ref xiArray, omArray, psz << sz - 1);
      for (int index7 = 0; index7 <= (psz << sz - 1) - 1; ++index7)
      {
        CurveScalarMultiplier.Multiply(ref xi, oaArray[index7].FirstValue, xiArray[index7]);
        CurveScalarMultiplier.Freeze(ref xi);
        CurveScalarMultiplier.CopyFrom(ref oaArray[index7].FirstValue, xi);
        CurveScalarMultiplier.Multiply(ref xi, oaArray[index7].SecondValue, xiArray[index7]);
        CurveScalarMultiplier.Freeze(ref xi);
        CurveScalarMultiplier.CopyFrom(ref oaArray[index7].SecondValue, xi);
        CurveScalarMultiplier.Multiply(ref xi, oaArray[index7].ThirdValue, xiArray[index7]);
        CurveScalarMultiplier.Freeze(ref xi);
        CurveScalarMultiplier.CopyFrom(ref oaArray[index7].ThirdValue, xi);
      }
      // A zero inverse in the first slot is treated as an internal failure.
      if (CurveScalarMultiplier.ZeroFlag(xiArray[0]) != 0)
        throw new CryptographicException("Should not happen.");
      return oaArray;
    }

    public static void EnsureParameters()
    {
      // Built at most once; later calls keep the existing instance.
      if (CryptoTables.Parameters != null)
        return;
      CryptoTables.Parameters = new DirectoryEntry(14, 30U, CryptoTables.polynomialWords.Length, CryptoTables.polynomialWords);
    }
  }
}
