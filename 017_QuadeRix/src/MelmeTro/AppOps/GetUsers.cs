/*
 * Lists API users in one of two ways: a single user looked up by the userName input, or a page of
 * users selected from app_users through OData-style attributes on the meta item. Both paths
 * produce a list of AppUser that the final loop turns into one output item per user.
 * BuildParameters turns the filter values parsed by ODataQueryBuilder into positional string
 * parameters for the count and select queries.
 */
using MelmeTro;
using QuadeRix;
using System;
using System.Collections;
using System.Collections.Generic;

namespace MelmeTro.AppOps
{
	
	public class GetUsers : RSBOperation
	{
		
		public void Exec(RSBContext a)
		{
			object obj = null;
			int num = -1;
			// A non-empty userName skips all OData filtering and paging. If no user matches, obj
			// stays null and nothing is output.
			if (!FileUtils.IsNullOrEmpty(a.GetInput("userName")))
			{
				object obj2 = AppUser.FindByUsername(a, a.GetInput("userName"));
				if (obj2 as AppUser != null)
				{
					obj = new TypedList<AppUser>();
					SessionHandler.CollectState<ArrayList, object>(obj as TypedList<AppUser>, (AppUser)obj2, 692, 721);
				}
			}
			else
			{
				object metaItem = a.GetMetaItem();
				object obj3 = null;
				// Without a requested ordering, users are sorted by username ascending.
				if (FileUtils.IsNullOrEmpty((metaItem as RSBItem).GetAttr("odata:orderby")))
				{
					(metaItem as RSBItem).SetAttr("odata:orderby", "username asc");
				}
				object obj4 = (metaItem as RSBItem).GetAttr("odata:filter");
				object obj5 = (metaItem as RSBItem).GetAttr("odata:top");
				object arg = (metaItem as RSBItem).GetAttr("odata:skip");
				object obj6 = (metaItem as RSBItem).GetAttr("odata:orderby");
				object obj7 = FileUtils.DefaultIfEmpty((metaItem as RSBItem).GetAttr("odata:navigation"), "app_users");
				try
				{
					// The count runs before the select and uses only the filter, so it reflects
					// all matching users, not the current page.
					if (DbHelper.HasCountMeta(a))
					{
						object a2 = ODataQueryBuilder.Parse("app_users/$count", "app_users", null, obj4 as string, null, null, null, null);
						object arg2 = ((ODataQueryBuilder)a2).Query.GetSql();
						num = AppUser.CountUsers(a, arg2 as string, this.BuildParameters((ODataQueryBuilder)a2));
					}
					obj3 = ODataQueryBuilder.Parse(obj7 as string, "app_users", "*", obj4 as string, obj5 as string, arg as string, obj6 as string, null);
					object arg3 = ((ODataQueryBuilder)obj3).Query.GetSql();
					obj = AppUser.SelectUsers(a, arg3 as string, this.BuildParameters((ODataQueryBuilder)obj3));
				}
				catch (Exception ex)
				{
					Exception value = ex;
					throw new RSBException("GetUser", ProtocolException.GetMessage((Exception)value));
				}
			}
			// A null result or an empty list produces no output items and raises no error.
			if (obj is TypedList<AppUser> && ((TypedList<AppUser>)obj).CountItems() > 0)
			{
				object obj8 = MySqlKeys.GetItemEnumerator<ArrayList>((TypedList<AppUser>)obj, 717, 669);
				try
				{
					while (((IEnumerator)obj8).MoveNext())
					{
						object obj9 = (AppUser)((IEnumerator)obj8).Current;
						a.SetOutput("username", (obj9 as AppUser).GetUser());
						a.SetOutput("authtoken", ((AppUser)obj9).GetAuthToken());
						a.SetOutput("active", FileUtils.BoolToString(((AppUser)obj9).IsActive()));
						a.SetOutput("method", ((AppUser)obj9).GetMethod());
						a.SetOutput("maxrequest", FileUtils.IntToString(((AppUser)obj9).GetMaxRequest()));
						a.SetOutput("maxconcurrent", FileUtils.IntToString((obj9 as AppUser).GetMaxConcurrent()));
						// The count is attached to every item only when a count query ran and
						// returned more than zero; both the -1 default and 0 are left out.
						if (num > 0)
						{
							a.SetOutput("count", FileUtils.IntToString(num));
						}
						a.PushItem();
					}
				}
				finally
				{
					// The enumerator is disposed only if it implements IDisposable.
					object obj10 = (obj8 as IEnumerator) as IDisposable;
					if (obj10 as IDisposable != null)
					{
						(obj10 as IDisposable).Dispose();
					}
				}
			}
		}
		
		/// <summary>
		/// Builds one parameter per parsed filter column. Each name is derived from the 1-based
		/// position (i + 1), the value is the matching filter value's text, and the type is
		/// "string". If Columns or FilterValues is null, the list stays empty. The loop is bounded
		/// by the Columns count but reads FilterValues at the same index, so FilterValues must hold
		/// at least as many entries.
		/// </summary>
		private ListWrapper<ScriptParameter> BuildParameters(ODataQueryBuilder a)
		{
			object obj = new ListWrapper<ScriptParameter>();
			if (a.Columns != null && a.FilterValues != null)
			{
				for (int i = 0; i < a.Columns.CountItems(); i++)
				{
					object obj2 = new ScriptParameter(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)(i + 1), "", 634, 631), a.FilterValues.PeekAt(i).Text);
					(obj2 as ScriptParameter).TypeName = "string";
					(obj as ListWrapper<ScriptParameter>).Add(obj2 as ScriptParameter);
				}
			}
			object result = (ListWrapper<ScriptParameter>)obj;
			return result as ListWrapper<ScriptParameter>;
		}
		
		public string Info()
		{
			return "<rsb:info desc='Gets the users.'><output name='username' description='The user identifier.'/><output name='authtoken' description='The token for the user.'/><output name='method' description='The HTTP methods that are allowed by this user.'/><output name='active' description='The user active state.'/><output name='maxrequest' description='The HTTP methods that are allowed by this user.'/><output name='maxconcurrent' description='The HTTP methods that are allowed by this user.'/></rsb:info>";
		}
	}
}
