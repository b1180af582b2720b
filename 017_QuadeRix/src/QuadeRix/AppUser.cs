/*
 * Holds one API user (name, auth token, allowed methods, active flag and request limits) and
 * persists it. Users go either in an app_users table or, for stores that are not DatabaseStorage,
 * as 'user' rows of app_settings. Each static operation opens a fallback store, pauses it, runs a
 * parameterized statement and resumes the store in a finally block. IsDatabaseStorage picks the
 * table and statement for each case, and QueryUsers turns result rows into AppUser objects for the
 * lookup methods. A limit of -1 means unset or unlimited.
 */
using System;
using System.Collections;
using System.Reflection;

namespace QuadeRix
{
	using MelmeTro;

	public class AppUser
	{
		/// <summary>
		/// NotSet and Unlimited share -1, so a stored limit cannot tell the two apart.
		/// </summary>
		public const int NotSet = -1;
		public const int Unlimited = -1;

		private string authToken = null;
		private bool active = true;
		private string method = null;
		/// <summary>
		/// limits carries the user name in Name, the maximum request count in Size and the maximum
		/// concurrent count in Length; the accessors below map to these fields.
		/// </summary>
		private HmacBase3.HmacState limits = new HmacBase3.HmacState();

		/// <summary>
		///		Constructor
		/// </summary>
		public AppUser()
		{
			// A new user starts active, with both limits at -1 and a null token and method.
			limits.Length = -1;
			limits.Size = -1;
		}

		/// <summary>
		/// Delegates with active set to true and both limits at -1.
		/// </summary>
		public AppUser(string user, string authToken, string method) : this(user, authToken, true, method, -1, -1)
		{
		}

		public AppUser(string user, string authToken, bool active, string method, int maxRequest, int maxConcurrent)
		{
			object obj1 = user;
			limits.Name = (string)obj1;
			this.authToken = authToken;
			this.active = active;
			this.method = method;
			int num1 = maxRequest;
			limits.Size = num1;
			int num2 = maxConcurrent;
			limits.Length = num2;
		}

		public void SetUser(string value)
		{
			object obj1 = value;
			limits.Name = (object)obj1 as string;
		}

		public void SetAuthToken(string value)
		{
			authToken = value;
		}

		public void SetActive(bool value)
		{
			active = value;
		}

		public void SetMethod(string value)
		{
			method = value;
		}

		/// <summary>
		/// Stored in limits.Size, which Insert and Update test to decide whether limit parameters
		/// are sent.
		/// </summary>
		public void SetMaxRequest(int value)
		{
			int num1 = value;
			limits.Size = num1;
		}

		public void SetMaxConcurrent(int value)
		{
			int num1 = value;
			limits.Length = num1;
		}

		public string GetUser()
		{
			object obj1 = limits.Name;
			return (string)obj1;
		}

		public string GetAuthToken()
		{
			object obj1 = authToken;
			return (object)obj1 as string;
		}

		public bool IsActive()
		{
			bool num1 = active;
			return num1;
		}

		public string GetMethod()
		{
			object obj1 = method;
			return obj1 as string;
		}

		public int GetMaxRequest()
		{
			int num1 = limits.Size;
			return num1;
		}

		public int GetMaxConcurrent()
		{
			int num1 = limits.Length;
			return num1;
		}

		/// <summary>
		/// Builds "INSERT INTO " plus the target table and columns, then adds the parameters in the
		/// order method, authtoken, active, the optional limits and username, and runs the
		/// statement with ScheduleTask. Unlike QueryUsers, no catch wraps errors here, so store
		/// exceptions reach the caller unchanged after Resume.
		/// </summary>
		public static void Insert(MelmeTro.RSBContext ctx, AppUser user)
		{
			object obj1 = PathAndCryptoSupport.JoinPaths<string, string>("INSERT INTO", Space, 804, 771);
			object obj2 = DbHelper.CreateFallbackStore(ctx);
			try
			{
				((IJobScheduler)obj2).Pause();

				object anon139 = new ListWrapper<ScriptParameter>();
				if (IsDatabaseStorage((IJobScheduler)obj2))
				{
					obj1 = PathAndCryptoSupport.JoinPaths<string, string>(obj1 as string, "app_users(method, authtoken, active, maxrequest, maxconcurrent, username) VALUES (@method, @authtoken, @active, @maxrequest, @maxconcurrent, @username)", 312, 287);
				}
				else
				{
					// For other stores the row goes to app_settings under section 'user'.
					obj1 = PathAndCryptoSupport.JoinPaths<string, string>(obj1 as string, "app_settings(section, value , name) VALUES ('user',@value, @name)", 421, 386);
				}
				(anon139 as ListWrapper<ScriptParameter>).Add(new ScriptParameter("method", user.GetMethod()));
				(anon139 as ListWrapper<ScriptParameter>).Add(new ScriptParameter("authtoken", user.GetAuthToken()));
				((ListWrapper<ScriptParameter>)anon139).Add(new ScriptParameter("active", FileUtils.BoolToString(user.IsActive())));

				// Database stores always get maxrequest. Other stores get it only when limits.Size
				// is not -1, so an unset limit adds no parameter on those stores.
				if (IsDatabaseStorage(obj2 as IJobScheduler) || user.limits.Size != -1)
				{
					object anon74 = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)user.GetMaxRequest(), 11, 6);
					(anon139 as ListWrapper<ScriptParameter>).Add(new ScriptParameter("maxrequest", (object)anon74));
				}

				// The condition reads limits.Size, as the maxrequest test does, so for
				// non-database stores maxconcurrent is sent exactly when maxrequest is.
				if (IsDatabaseStorage(obj2 as IJobScheduler) || user.limits.Size != -1)
				{
					((ListWrapper<ScriptParameter>)anon139).Add(new ScriptParameter("maxconcurrent", MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)user.GetMaxConcurrent(), 429, 416)));
				}
				(anon139 as ListWrapper<ScriptParameter>).Add(new ScriptParameter("username", user.GetUser()));

				((IJobScheduler)obj2).ScheduleTask((string)obj1, (ListWrapper<ScriptParameter>)anon139);
			}
			finally
			{
				((IJobScheduler)obj2).Resume();
			}
		}

		/// <summary>
		/// Removes the user's row from app_users by username, or from app_settings under section
		/// 'user' by name. In both cases only a username parameter is added.
		/// </summary>
		public static void Delete(MelmeTro.RSBContext ctx, AppUser user)
		{
			object obj1 = PathAndCryptoSupport.JoinPaths<string, string>("DELETE FROM", Space, 14, 41);
			object obj2 = DbHelper.CreateFallbackStore(ctx);
			try
			{
				((IJobScheduler)obj2).Pause();

				object anon137 = new ListWrapper<ScriptParameter>();
				if (IsDatabaseStorage(obj2 as IJobScheduler))
				{
					obj1 = PathAndCryptoSupport.JoinPaths<string, string>(obj1 as string, "app_users WHERE username=@username", 588, 619);
				}
				else
				{
					obj1 = PathAndCryptoSupport.JoinPaths<string, string>(obj1 as string, "app_settings WHERE section = 'user' and name=@name", 875, 844);
				}
				(anon137 as ListWrapper<ScriptParameter>).Add(new ScriptParameter("username", user.GetUser()));

				((IJobScheduler)obj2).ScheduleTask((string)obj1, anon137 as ListWrapper<ScriptParameter>);
			}
			finally
			{
				((IJobScheduler)obj2).Resume();
			}
		}

		/// <summary>
		/// True only when the store is a DatabaseStorage; every other store type takes the
		/// app_settings path.
		/// </summary>
		private static bool IsDatabaseStorage(IJobScheduler store)
		{
			bool result = store is DatabaseStorage;
			return result;
		}

		public static void Update(MelmeTro.RSBContext ctx, AppUser user)
		{
			object obj1 = PathAndCryptoSupport.JoinPaths<string, string>("UPDATE", Space, 454, 481);
			object obj2 = DbHelper.CreateFallbackStore(ctx);
			try
			{
				(obj2 as IJobScheduler).Pause();

				object anon128 = new ListWrapper<ScriptParameter>();
				if (IsDatabaseStorage(obj2 as IJobScheduler))
				{
					obj1 = TransferPump.ReplaceText<string, string, string>(obj1 as string, "app_users SET", Space, 'ʰ', 'ʻ');
				}
				else
				{
					obj1 = TransferPump.ReplaceText<string, string, string>(obj1 as string, "app_settings SET section='user',", Space, 'ɪ', 'ɡ');
				}
				obj1 = PathAndCryptoSupport.JoinPaths<string, string>(obj1 as string, "method=@method,authtoken=@authtoken,active=@active,maxrequest=@maxrequest,maxconcurrent=@maxconcurrent WHERE username=@username", 277, 306);

				(anon128 as ListWrapper<ScriptParameter>).Add(new ScriptParameter("method", user.GetMethod()));
				(anon128 as ListWrapper<ScriptParameter>).Add(new ScriptParameter("authtoken", user.GetAuthToken()));
				(anon128 as ListWrapper<ScriptParameter>).Add(new ScriptParameter("active", FileUtils.BoolToString(user.IsActive())));

				if (IsDatabaseStorage(obj2 as IJobScheduler) || user.limits.Size != -1)
				{
					object anon50 = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)user.GetMaxRequest(), 912, 925);
					(anon128 as ListWrapper<ScriptParameter>).Add(new ScriptParameter("maxrequest", (object)anon50));
				}
				if (IsDatabaseStorage(obj2 as IJobScheduler) || user.limits.Size != -1)
				{ 
					object anon46 = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)user.GetMaxConcurrent(), 643, 654);
					(anon128 as ListWrapper<ScriptParameter>).Add(new ScriptParameter("maxconcurrent", (object)anon46));
				}
				(anon128 as ListWrapper<ScriptParameter>).Add(new ScriptParameter("username", user.GetUser()));

				(obj2 as IJobScheduler).ScheduleTask((string)obj1, (ListWrapper<ScriptParameter>)anon128);
			}
			finally
			{
				((IJobScheduler)obj2).Resume();
			}
		}

		/// <summary>
		/// Runs the caller's SQL on a new fallback store. On non-database stores the SQL is
		/// replaced by a read of every user row.
		/// </summary>
		public static TypedList<AppUser> SelectUsers(MelmeTro.RSBContext ctx, string sql, ListWrapper<ScriptParameter> args)
		{
			object anon122 = QueryUsers(ctx, sql, args, DbHelper.CreateFallbackStore(ctx));
			return (TypedList<AppUser>)anon122;
		}

		private static TypedList<AppUser> QueryUsers(MelmeTro.RSBContext ctx, string sql, ListWrapper<ScriptParameter> args, IJobScheduler store)
		{
			Object obj1 = null;
			object anon121 = new TypedList<AppUser>();
			try
			{
				store.Pause();

				// Non-database stores ignore the passed SQL and read all 'user' rows, leaving
				// callers to filter the list themselves.
				if (!IsDatabaseStorage(store))
				{
					sql = "SELECT username, method, authtoken, active, maxrequest, maxconcurrent FROM app_settings WHERE section = 'user'";
				}

				obj1 = store.ScheduleJob(sql, args);

				// Columns are read by position in the order username, method, authtoken, active,
				// maxrequest, maxconcurrent. A null column keeps the constructor default; for
				// example, a row with null active and maxconcurrent yields an active user whose
				// maxconcurrent stays -1.
				while (obj1 is DataResult && ((DataResult)obj1).Read())
				{
					object anon120 = new AppUser();

					if (((DataResult)obj1).GetValue(0) != null)
					{
						object obj3 = EdiHelpers.FormatAsString<object>((obj1 as DataResult).GetValue(0), 'ų', 309);
						((AppUser)anon120).limits.Name = (string)obj3;
					}

					if (((DataResult)obj1).GetValue(1) != null)
					{
						((AppUser)anon120).method = EdiHelpers.FormatAsString<object>(((DataResult)obj1).GetValue(1), '˨', 686);
					}

					if (((DataResult)obj1).GetValue(2) != null)
					{
						((anon120 as AppUser)).authToken = EdiHelpers.FormatAsString<object>(((DataResult)obj1).GetValue(2), 'ā', 327);
					}

					if (((DataResult)obj1).GetValue(3) != null)
					{
						((AppUser)anon120).active = FileUtils.ParseBool(EdiHelpers.FormatAsString<object>(((DataResult)obj1).GetValue(3), 'Ē', 340), true);
					}

					if (((DataResult)obj1).GetValue(4) != null)
					{
						(anon120 as AppUser).limits.Size = FileUtils.ParseIntOrDefault(EdiHelpers.FormatAsString<object>(((DataResult)obj1).GetValue(4), '˹', 703), -1);
					}

					if (((DataResult)obj1).GetValue(5) != null)
					{
						((AppUser)anon120).limits.Length = FileUtils.ParseIntOrDefault(EdiHelpers.FormatAsString<object>(((DataResult)obj1).GetValue(5), 'æ', 160), -1);						
					}

					// Each built user is handed, together with the list, to
					// SessionHandler.CollectState before the next row is read.
					SessionHandler.CollectState<System.Collections.ArrayList, object>(anon121 as TypedList<AppUser>, anon120, 311, 338);
				}
			}
			catch (Exception ex)
			{
				var exception = ex;
				// Any read or parse failure surfaces as an RSBException tagged UserSelect; the
				// finally block still closes the result and resumes the store.
				throw new MelmeTro.RSBException("UserSelect", ProtocolException.GetMessage((Exception)exception));
			}
			finally
			{
				if ((DataResult)obj1 != null)
				{
					((DataResult)obj1).Close();
				}

				store.Resume();
			}

			return (TypedList<AppUser>)anon121;
		}

		/// <summary>
		/// For database stores, returns the first row. For other stores, scans every user for a
		/// case-insensitive name match. An empty username adds no parameter, and null comes back
		/// when nothing matches.
		/// </summary>
		public static AppUser FindByUsername(MelmeTro.RSBContext ctx, string username)
		{
			object obj1 = "SELECT username, method, authtoken, active, maxrequest, maxconcurrent FROM app_users WHERE username = @username";

			object obj2 = new ListWrapper<ScriptParameter>();
			if (!FileUtils.IsNullOrEmpty(username))
			{
				(obj2 as ListWrapper<ScriptParameter>).Add(new ScriptParameter("username", username));
			}

			object obj3 = DbHelper.CreateFallbackStore(ctx);
			object obj4 = QueryUsers(ctx, (string)obj1, (ListWrapper<ScriptParameter>)obj2, (IJobScheduler)obj3);

			if (IsDatabaseStorage(obj3 as IJobScheduler))
			{
				if ((TypedList<AppUser>)obj4 != null && (obj4 as TypedList<AppUser>).CountItems() > 0)
				{
					return (AppUser)(obj4 as TypedList<AppUser>).PeekAt(0);
				}
			}
			else
			{
				for ( int num1=0 ; num1 < (obj4 as TypedList<AppUser>).CountItems() ; num1++ )
				{
					object anon153 = (obj4 as TypedList<AppUser>).PeekAt(num1);
					if (FileUtils.EqualsIgnoreCase(username, (anon153 as AppUser).GetUser()))
					{
						return (AppUser)anon153;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Only database stores run the SQL. The first column of the first row is parsed as the
		/// count and returned from inside the loop, and the finally block still closes the result
		/// and resumes the store. Non-database stores, or a query with no rows, return -1. An
		/// unparseable count becomes an RSBException tagged GetUserCount.
		/// </summary>
		public static int CountUsers(MelmeTro.RSBContext ctx, string sql, ListWrapper<ScriptParameter> args)
		{
			object obj1 = DbHelper.CreateFallbackStore(ctx);
			Object obj2 = null;

			try
			{
				((IJobScheduler)obj1).Pause();
											
				if (IsDatabaseStorage(obj1 as IJobScheduler))
				{
					obj2 = (obj1 as IJobScheduler).ScheduleJob(sql, args);

					while (obj2 is DataResult && ((DataResult)obj2).Read())
					{
						return FileUtils.ParseIntOrThrow(EdiHelpers.FormatAsString<object>((obj2 as DataResult).GetValue(0), '#', 101));
					}
				}
			}
			catch (Exception ex)
			{
				var exception = ex;
				throw new MelmeTro.RSBException("GetUserCount", ProtocolException.GetMessage((Exception)exception));
			}
			finally
			{
				if ((DataResult)obj2 != null)
				{
					((DataResult)obj2).Close();
				}

				(obj1 as IJobScheduler).Resume();
			}

			return -1;
		}

		/// <summary>
		/// Like FindByUsername, but matches the auth token; on non-database stores the match
		/// is case-sensitive.
		/// </summary>
		public static AppUser FindByAuthToken(MelmeTro.RSBContext ctx, string authToken)
		{
			object obj1 = "SELECT username, method, authtoken, active, maxrequest, maxconcurrent FROM app_users WHERE authtoken = @authtoken";

			object obj2 = new ListWrapper<ScriptParameter>();
			if (!FileUtils.IsNullOrEmpty(authToken))
			{
				(obj2 as ListWrapper<ScriptParameter>).Add(new ScriptParameter("authtoken", authToken));
			}

			object obj3 = DbHelper.CreateFallbackStore(ctx);
			object obj4 = QueryUsers(ctx, (string)obj1, (ListWrapper<ScriptParameter>)obj2, obj3 as IJobScheduler);
			
			if (IsDatabaseStorage(obj3 as IJobScheduler))
			{
				if (obj4 is TypedList<AppUser> && (obj4 as TypedList<AppUser>).CountItems() > 0)
				{
					return (AppUser)(obj4 as TypedList<AppUser>).PeekAt(0);
				}
			}
			else
			{
				// The ordinal comparison means a null token matches users whose stored token is
				// also null.
				for (int num1 = 0; ; num1++)
				{
					if (num1 >= (obj4 as TypedList<AppUser>).CountItems())
					{
						break;
					}
					object anon154 = (obj4 as TypedList<AppUser>).PeekAt(num1);
					if (string.Equals(authToken, (anon154 as AppUser).GetAuthToken(), StringComparison.Ordinal))
					{
						return (AppUser)anon154;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// A single space appended after each SQL verb. As a static initializer, it is set before
		/// any static method here reads it.
		/// </summary>
		private static string Space = " ";
	}
}
