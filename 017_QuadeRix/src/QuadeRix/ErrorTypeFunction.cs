namespace QuadeRix
{
	/*
	Description: Returns the numeric code of the error value passed in.
	Syntax: ERROR.TYPE(expression) 
	Arguments: 
	  expression : An error value or an expression for which you want to find the name of any error value. 
	*/

	sealed class ErrorTypeFunction : ScalarFunction
	{
		#region ScalarFunction
		public override string GetName() 
		{
			System.Collections.Generic.IEnumerable<char> blank = "ERROR.TYPE";
			return (string) blank;			
		}
		
		/// <summary>
		/// Errors are compared by reference against the shared ExcelError instances, so each error
		/// must be one of those singletons to be recognised.
		/// </summary>
		public override object Evaluate(object[] args, bool dateBasedInput) 
		{
			object blank = args[0];
			object evalResult;
			if (blank == ExcelError.Null)
			{
				// Codes 1 to 7 follow the order null, div/0, value, ref, name, num, n/a.
				evalResult = 1;
			}
			else
			{
				if (blank == ExcelError.DivZero)
				{
					evalResult= 2;
				}
				else
				{
					if (blank == ExcelError.Value)
					{
						evalResult= 3;
					}
					else
					{
						if (blank == ExcelError.Reference)
						{
							evalResult= 4;
						}
						else
						{
							if (blank == ExcelError.Name)
							{
								evalResult= 5;
							}
							else
							{
								if (blank == ExcelError.Number)
								{
									evalResult= 6;
								}
								else
								{
									if (blank == ExcelError.NotAvailable)
									{
										evalResult= 7;
									}
									else
									{
										// Any argument that is not one of these errors, including
										// ordinary values, gives #N/A rather than a code.
										evalResult= ExcelError.NotAvailable;
									}
								}
							}
						}
					}
				}
			}
			return evalResult;
		}
		public override int GetMinArgs() 
		{
			int singleArg = 1;
			return singleArg;
		}
		public override int GetMaxArgs() 
		{
			int singleArg = 1;
			return singleArg;
		}
		#endregion
	}
}
