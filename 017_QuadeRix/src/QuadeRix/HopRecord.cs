/*
 * Holds one traceroute hop: the responding address and the attempts value live inside addressInfo,
 * next to the host name, round trip, status text and send time. TraceRouteOperation creates one
 * record per hop and sets SentTicks before probing. It later fills in the address and round trip
 * from the reply and the host name from DNS, and on failure it stores an error code through
 * SetAttempts.
 */
using System;
using System.Runtime.InteropServices;

namespace QuadeRix {

    internal sealed class HopRecord : ICloneable {
        string hostName;
        int roundTrip;
        string status;
        /// <summary>
        /// Milliseconds from TraceRouteOperation.CurrentMilliseconds at the moment the probe left;
        /// elapsed time and the hop timeout are measured against it.
        /// </summary>
        internal long SentTicks = 0;
        private EncryptedContentInfo.OidContext addressInfo = new EncryptedContentInfo.OidContext();

        /// <summary>
        /// Leaves status null and the attempts value at its default.
        /// </summary>
        public HopRecord(string address, string host, int time) {
            addressInfo.oid = address;
            hostName = host;
            roundTrip = time;
        }

        public HopRecord() {
            addressInfo.oid = "";
            hostName = "";
            roundTrip = 0;
            addressInfo.length = 0;
            status = "";
        }

        public string GetAddressText() {
            return addressInfo.oid;
        }

        public string GetHostName() {
            return hostName;
        }

        public int GetRoundTrip() {
            return roundTrip;
        }

        public int GetAttempts() {
            return addressInfo.length;
        }

        public string GetStatus() {
            return status;
        }

        public void SetAddressText(string value) {
            addressInfo.oid = value;
        }

        public void SetHostName(string value) {
            hostName = value;
        }

        public void SetRoundTrip(int value) {
            roundTrip = value;
        }

        public void SetAttempts(int value) {
            addressInfo.length = value;
        }

        public void SetStatus(string value) {
            status = value;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares any referenced objects with
        /// the original.
        /// </summary>
        public object Clone() {
            return this.MemberwiseClone();
        }

        /// <summary>
        /// AllocHGlobal returns unmanaged memory that the caller must release with
        /// Marshal.FreeHGlobal; key1 and key2 play no part in the allocation.
        /// </summary>
        internal static IntPtr AllocateNativeBlock(int size, int key1, int key2) {
            return Marshal.AllocHGlobal(size);
        }

        internal sealed class PacketBuffer {
            internal byte[] Payload;
            internal int Length;

            internal PacketBuffer() {
            }
        }

    }
}
