namespace QuadeRix
{
	/// <summary>
	/// The owner of an RfcServer (ConnectionProxy2), told of the server's events: check, commit,
	/// confirm and rollback of a transaction, errors, function calls, the IDoc control and data
	/// records, the start and end of an IDoc, and log lines.
	/// </summary>
	internal interface IPortClient
	{
		// check transaction
		void NotifyFlagsChanged(string a, bool[] d);

		// commit transaction
		void NotifyNameRemoved(string a);

		// confirm transaction
		void NotifyNameAdded(string a);

		// error
		void NotifyItemChanged(int a, string d);

		// function call
		void NotifyItemMoved(string a, string d, string f);

		// IDoc control record
		void NotifyItemRemoved(string a);

		// IDoc data record
		void NotifyItemCleared(string a);

		// IDoc end
		void NotifyReset();

		// IDoc start
		void NotifyShutdown();

		// log
		void NotifyUpdate(string a);

		// rollback transaction
		void NotifyRefresh(string a);
	}
}
