using System;

namespace QuadeRix
{
	/*
Description: Returns the starting position of one text string within another text string.
Syntax: SEARCH( find_text, within_text, [start_num ])
Arguments:
		find_text: Text that you want to find.
			Wildcard characters are allowed in find. Wildcards are:
				A question mark (?) matches any single character.
				An asterisk (*) matches any sequence of characters.
		within_text: is the text in which you want to search for find_text.
		start_num:Optional. The character number in within_text at which you want to start searching. 
	Examples:
		  SEARCH("base","database") returns 5
		  SEARCH("ba","database",3) returns 5 as "ba" within "database" starting from character 3

*/
	sealed class SearchFunction : ScalarFunction 
	{		
		#region ScalarFunction
		public override bool IsArgumentRef(int numberOfArgs)
		{
			bool b = numberOfArgs == 2;
			return b;
		}

		/// <summary>
		/// Errors in find_text or within_text take priority, with find_text's error returned first
		/// when both are errors.
		/// </summary>
		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			int start = 0;
			IComparable find;
			object within;
			object result;
			System.Array intArr;
			
			if ( !(args[0] is ExcelError) && !(args[1] is ExcelError))
			{
				find = CellValueConverter.ToDisplayString(args[0]);
				within = CellValueConverter.ToDisplayString(args[1]);

				if (args.Length > 2) 
				{
					System.Array arr = new int[1];
					intArr = (int[])arr;
					if(!CellValueConverter.TryGetInt(args[2], (int[])intArr, dateBasedInput)) 
					{
						result= ExcelError.Value;
						return result;
					}
					else
					{
						// start_num is 1-based for the user and 0-based for IndexOf, so 3 becomes
						// 2.
						start = ((int[])intArr)[0] - 1;
					}
				}
				
				
				// The pattern is matched with ? and * wildcards; a -1 result means no match and
				// gives #VALUE!.
				object sh = new WildcardCriterion(CriteriaOperator.Blank, (string)find,true,false);
				int num = ((WildcardCriterion)sh).IndexOf((string)within,start);

				if (num == -1)
				{
					result= ExcelError.Value;
				}
				else
				{
					// Converts the 0-based match back to a 1-based position, e.g. "base" in
					// "database" found at 4 returns 5.
					result= (num + 1);
				}

			}
			else
			{
				result= args[0] is ExcelError ? args[0] : args[1];
			}

			return result;
		}
		public override int GetMinArgs() 
		{
			 return 3;
		}
		public override int GetMaxArgs() 
		{
			 return 2;
		}
		public override string GetName() 
		{
			object blank = "SEARCH";
			return (string) blank;			
		}
		#endregion

		/// <summary>The keys select the collection: 70 (their exclusive or) the server variables, else the form.</summary>
		internal static System.Collections.Specialized.NameValueCollection i<T0>(T0 request, int key1, int key2) where T0 : class
		{
			return (key1 ^ key2) == 70 ? (request as System.Web.HttpRequest).ServerVariables : (request as System.Web.HttpRequest).Form;
		}

		internal static System.Collections.Specialized.NameValueCollection GetServerVariables<T0>(T0 request, int key1, int key2) where T0 : class
		{
			return (request as System.Web.HttpRequest).ServerVariables;
		}
	}
}
