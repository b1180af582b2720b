namespace QuadeRix
{
	/// <summary>
	/// Builds the AS2 client (EdiClient2) of a trading port from the profile and the port, and checks
	/// the AS2 identifiers of an incoming message.
	/// </summary>
	internal static class As2MessageBuilder
	{
		/// <summary>
		/// Accepts a message only when the receiver id contains the local id and the sender id
		/// contains the port's AS2 identifier or its name. The local id is the profile's AS2
		/// identifier, or the port's alternate one (a paid setting) when it is set; otherwise the
		/// operation's error code is set to 999 and the call fails.
		/// </summary>
		public static void ValidateEdiRecipient(PortOperation operation, As2Profile profile, AS2Port port, bool isFree, string receiverId, string senderId)
		{
			string localId = FileUtils.DefaultIfEmpty(profile.GetValue("as2identifier"), "");
			if (!isFree && !FileUtils.IsNullOrEmpty(port.GetValue("alternateas2identifier")))
			{
				localId = port.GetValue("alternateas2identifier");
			}
			string partnerId = FileUtils.DefaultIfEmpty(port.GetValue("as2identifier"), "");
			receiverId = receiverId ?? "";
			senderId = senderId ?? "";
			if (!(receiverId.IndexOf(localId) >= 0 && (senderId.IndexOf(port.GetPortId()) >= 0 || senderId.IndexOf(partnerId) >= 0)))
			{
				if (operation != null)
				{
					operation.SelectedIndex = 999;
				}
				throw As2Helper.CreateException("receivefile", string.Format("The EDI message is meant for {0}. [{1}]", receiverId, localId));
			}
		}
	}
}
