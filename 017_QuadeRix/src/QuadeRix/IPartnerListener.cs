namespace QuadeRix
{
	/// <summary>
	/// The events a partner profile manager (ProfileManager) raises to its owner: a status code with
	/// its text, and a changed name, list or value.
	/// </summary>
	internal interface IPartnerListener
	{
		void NotifyStatusChanged(int code, string message);
		void NotifyNameChanged(string name, string value);
		void NotifyListChanged(string name, string[] values);
		void NotifyValueChanged(string name, string value);
	}
}
