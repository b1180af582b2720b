namespace QuadeRix
{
    internal class VirtualFileRecordState
    {
        /// <summary>
        /// The fields of a virtual file start or response record: date and time, destination,
        /// user data and extended data, reason text, reason code and the
        /// compression flag.
        /// </summary>
        internal sealed class FileRecordData
        {
            internal string Date;
            internal string Time;
            internal string Destination;
            internal byte[] UserData;
            internal byte[] ExtendedData;
            internal string ReasonText;
            internal int ReasonCode;
            internal bool Compressed;
        }
    }
}
