/*
 * Resolves and sets the attributes of the "_rsb" item: the user name, the running script's path,
 * and the template cache file and key. ResolveAttribute and UpdateAttribute both branch on the
 * attribute name. The cache entries reach the CacheWriteStream held by the context's config only
 * when that config is a CacheTeeStream. FindChildren reports the names that can be enumerated, and
 * CopyAttributes returns a new instance bound to the same context.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.Caching;
using System.Collections;
using MelmeTro;
using MelmeTro.BeldeVio;

namespace QuadeRix
{
	/// <summary>
	/// Keeps the ScriptContext in BackupConnection and reads it on every lookup rather than caching
	/// resolved values.
	/// </summary>
	internal sealed class CacheAttributes : ItemBase
	{
		public const string Prefix = "_rsb";
		public string Pattern;
		public string DefaultValue;

		public CacheAttributes(ScriptContext pContext)
		{
			this.ItemName = Prefix;
			Pattern = "*";
			this.BackupConnection = pContext;
			DefaultValue = "";
		}
		
		/// <summary>
		/// The copy shares the context and takes pName as its Pattern. pReturnType is ignored, and
		/// DefaultValue starts again as the empty string.
		/// </summary>
		public override ChannelInfo CopyAttributes(string pName, bool pReturnType)
		{   
			CacheAttributes item = new CacheAttributes(BackupConnection);
			item.Pattern = pName;
			return item;
		}

		public override string ResolveAttribute(string pName, bool pReturnType)
		{
			string result = null;
			HelpPageBase page = (HelpPageBase)BackupConnection.Format.Validity.A();

			// For authuser, a name is returned only when the wrapper is an IFileAccessor and the
			// name is a non-empty string; every other case yields DefaultValue.
			if (TextCodec.EqualsIgnoreCase(pName, "authuser"))
			{      
				object current = ContextFactory.CreateWrapper();
				if (current is IFileAccessor)
				{         
					object usr = ((IFileAccessor)current).GetUserName();

					if (usr != null && EncodeStream.GetStringLength<string>(usr as string, 872, 863) > 0)
					{
						return usr as string;
					}
				}
				return DefaultValue;
			}
			else if (TextHelper2.Matches<string, string>(pName, "script", 304, 263))
			{
				// The page path is unescaped and given forward slashes so that it can be compared
				// with the base directory, which gets the same slash conversion.
				string scriptPath = 
							RsbUtilities.ToForwardSlashes (
									RsbUtilities.UnescapeText ( page.j() )
							);

				object current = ContextFactory.CreateWrapper();
				result = scriptPath;

				if ((IFileAccessor)current != null)
				{

					string baseDir = RsbUtilities.ToForwardSlashes(BackupConnection.Format.D);

					// The path is rewritten only when the base directory occurs in the script path
					// and is strictly shorter. It then becomes "~/" joined with the script path's
					// tail taken at the base directory's length; otherwise the full path is
					// returned.
					if ((ConnectionHandlerBase2.FindTextIndex<string, string>(scriptPath, baseDir, 985, 945) != -1) &&
						EncodeStream.GetStringLength<string>(baseDir, 517, 562) < EncodeStream.GetStringLength<string>(scriptPath, 512, 567)
						)
					{
						result = 
							PathAndCryptoSupport.JoinPaths<string, string> ( 
											"~/",
											TextCodec
												.TailOfString ( 
													scriptPath,
													EncodeStream.GetStringLength<string>(baseDir, 849, 870) ),
											473, 510
									);
					}
				}
			}
			else if (TextCodec.EqualsIgnoreCase(pName, "templateCacheFile"))
			{
				// With any other config type, the cache attributes resolve to null.
				if (BackupConnection.config is CacheTeeStream)
				{   
					InputStream att = 
						((CacheTeeStream)BackupConnection.config)
										.GetCacheStream();

					result = ((CacheWriteStream)att).GetPath();
				}
			}
			else if (TextCodec.EqualsIgnoreCase(pName, "templateCacheKey"))
			{
				if (BackupConnection.config is CacheTeeStream)
				{
					InputStream att = 
						((CacheTeeStream)BackupConnection.config)
										.GetCacheStream();

					result = ((CacheWriteStream)att).GetItemKey();
				}
			}
			return result;
		}

		public override void UpdateAttribute(string pName, string pValue)
		{	

			if (TextCodec.EqualsIgnoreCase(pName, "templateCacheFile"))
			{
				if (BackupConnection.config is CacheTeeStream)
				{
					InputStream att = 
						((CacheTeeStream)BackupConnection.config)
										.GetCacheStream();

					// A value matching "NULL" clears the path instead of storing the literal text.
					if (TextHelper2.Matches<string, string>(pValue, "NULL", 799, 808))
						((CacheWriteStream)att).SetPath(null);
					else
						((CacheWriteStream)att).SetPath(pValue);
				}
			}
			else if (TextCodec.EqualsIgnoreCase(pName, "templateCacheKey"))
			{
				if (BackupConnection.config is CacheTeeStream)
				{
					InputStream att = 
						((CacheTeeStream)BackupConnection.config)
										.GetCacheStream();

					if (TextHelper2.Matches<string, string>(pValue, "NULL", 705, 758))
						((CacheWriteStream)att).SetItemKey(null);
					else
						((CacheWriteStream)att).SetItemKey(pValue);
				}
			}
			else
			{
				// Only the two template cache names can be set; script and authuser cannot be
				// written through this method.
				throw (new RSBException("rsb", 
						"The attribute " + pName + " cannot be set."));
			}
		}

		public override UntypedList FindChildren(string pNamespace, bool pReturnType)
		{
			// The three names are collected in order; authuser can be resolved but is not among
			// them.
			ArrayList parameterList = new UntypedList();

			string[] parameterNames = 
				new string[]{
							"script",
							"templateCacheFile",
							"templateCacheKey"};


			for(int i = 0; i< parameterNames.Length; i++)
			{
				SessionHandler.CollectState<ArrayList, object>(parameterList, parameterNames[i], 1017, 924);
			}

			return (UntypedList)parameterList;
		}
	}
}
