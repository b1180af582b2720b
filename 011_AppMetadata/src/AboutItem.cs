using MelmeTro;

namespace App.Metadata
{
	/// <summary>
	/// This class represents a read-only RSBItem that acts as a proxy to
	/// any RSBMessage implementation that can expose the RSBMessage.HTTPHEADERS,
	/// RSBMessage.COOKIES, or RSBMessage.ABOUT.
	/// </summary>
	internal sealed class AboutItem : UnsupportedItem
	{
		/// <summary>
		/// Data Access Layer class through which to obtain the server details.
		/// </summary>
		private RequestContext context = null;
		public string nameFilter = "*";
		/// <summary>
		/// These names are listed regardless of the selector or nameFilter; "ec2nodeid" and
		/// "ec2instanceid" have no matching branch in GetAttr and read as null.
		/// </summary>
		internal ObjectList aboutNames = new ObjectList();

		/// <summary>
		/// The Data Access Layer class through which to obtain the server details.
		/// </summary>
		/// <param name="context">The Data Access Layer class.</param>
		public AboutItem(RequestContext context)
		{
			DynamicTempName = AboutTempName;
			this.context = context;
			aboutNames.Add((object)"nodeid");
			aboutNames.Add((object)"ec2nodeid");
			aboutNames.Add((object)"ec2instanceid");
			aboutNames.Add((object)"sno");
			aboutNames.Add((object)"approot");
			aboutNames.Add((object)"appbin");
			aboutNames.Add((object)"env");
		}

		/// <summary>
		/// Creates a clone of the ABOUT proxy with the given name filter.
		/// </summary>
		public override RsbItem CopyMatching(string name, bool recurse)
		{
			AboutItem copy = new AboutItem(context);
			copy.nameFilter = name;
			RsbItem item = copy;
			return item;
		}
		
		public override string GetAttr(string name, bool recurse)
		{
			string value;
			if (StringHelper.ut(name, "nodeid"))
			{
				// Known names never return null; a missing source value becomes "", so CountValues
				// reports 1.
				value = NodeInfo.Nq() == null ? "" : NodeInfo.Nq();
			}
			else if (StringHelper.ut(name, "sno"))
			{
				value = context.outputOptions.H == null ? "" : context.outputOptions.H;
			}
			else if (StringHelper.ut(name, "approot"))
			{
				value = context.outputOptions.M == null ? "" : context.outputOptions.M;
			}
			else if (StringHelper.ut(name, "appbin"))
			{
				value = context.outputOptions.I == null ? "" : context.outputOptions.I;
			}
			else if (StringHelper.ut(name, "env"))
			{
				value = CacheProvider2.u == null ? "" : CacheProvider2.u;
			}
			else
			{
				value = null;
			}
			return value;
		}
		
		/// <summary>
		/// Gets the names of all server details.
		/// </summary>
		public override ObjectList GetMatchingNames(string name, bool recurse)
		{
			// The shared list itself is returned, so callers that change it change this item.
			return aboutNames;
		}
		
		public override void SetAttribute(string name, string value)
		{
		}
		
		/// <summary>
		/// The tag name of the RSBItem object.
		/// </summary>
		public static string AboutTempName = "_about";
	}
}
