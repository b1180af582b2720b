/*
 * Provides helpers shared by the operations: it builds exceptions whose names carry the fa prefix
 * and resolves the profiles directory from the profile feed.
 */
using MelmeTro;
using AS2Connector34y;

namespace MelmeTro.As2connectorOps
{
	public class Util
	{
		public const string NS = "<ns prefix='fa' name='http://www.melmetro.com/ns?As2connectorOps/v2/'/>";
		public const string NS_PREFIX = "fa";

		public static RSBException CreateException(string name, string message)
		{
			RSBException ex = new RSBException("fa:" + name, message);
			return ex;
		}

		/// <summary>
		/// Reads only the first item of the rsbProfile feed, so the feed must return at least one
		/// item. A non-empty product data directory maps to its profiles subfolder. Otherwise the
		/// default data directory maps to as2connector/profiles.
		/// </summary>
		public static string GetDataDirectory(RSBContext ctx) {
			RSBItem item = ctx.CreateItem();
			item.SetAttr("action", "get");

			RSBItem[] items = ctx.GetFeed("rsbProfile", item);
			string profileDataDir = items[0].GetAttr("profile:as2connector_datadir_global");

			string dataDir;
			if (profileDataDir != null && profileDataDir.Length > 0)
			{
				dataDir = QuadeRix.FileUtils.CombineRelativePath(ctx.MapPath(profileDataDir), "profiles");
			}
			else
			{
				string defaultDataDir = items[0].GetAttr("profile:default_datadir_global");
				dataDir = QuadeRix.FileUtils.CombineRelativePath(ctx.MapPath(defaultDataDir), "as2connector/profiles");
			}
			return dataDir;
		}
	}
}
