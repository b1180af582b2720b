/*
 * Holds the host, user, enabled flag, timeout and home directory for a connection, set either all
 * at once or to empty and zero defaults, and copies them with a shallow clone.
 */
using System;

namespace SFTPConnector10U
{
	internal sealed class ConnectionSettings : QuadeRix.EdiNodeBase
	{
		public ConnectionSettings(string host, string userName, bool enabled, long timeout, string homeDirectory)
		{
			this.Host2 = host;
			this.UserName2 = userName;
			this.Enabled = enabled;
			this.Timeout = timeout;
			this.HomeDirectory = homeDirectory;
		}

		public ConnectionSettings()
		{
			this.Host2 = "";
			this.UserName2 = "";
			this.Enabled = false;
			this.Timeout = 0L;
			this.HomeDirectory = "";
		}

		public override Object Clone()
		{
			// MemberwiseClone copies field values, so the clone shares the same string instances,
			// which cannot change.
			Object h = MemberwiseClone();
			return h;
		}

		protected internal string Host2;

		protected internal string UserName2;

		protected internal bool Enabled;

		protected internal long Timeout;

		protected internal string HomeDirectory;

		internal sealed class ProtocolBuffer
		{
			internal ProtocolBuffer()
			{
			}

			internal bool IsFinal;

			internal byte[] Payload;

			internal uint Sequence;

			internal uint Size;
		}
	}
}
