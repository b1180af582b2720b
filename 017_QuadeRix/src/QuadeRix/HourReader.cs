namespace QuadeRix
{
    /// <summary>
    /// Reads the month of a date, as the MONTH function and ExcelDate's days-in-month call it.
    /// </summary>
    internal static class HourReader
    {
        internal static int H(ref System.DateTime time, int key1, int key2)
        {
            return time.Month;
        }
    }
}
