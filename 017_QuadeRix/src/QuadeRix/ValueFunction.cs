/*
 * VALUE converts one argument to a number in two stages. It first tries TryGetDouble directly. If
 * that fails, it tries TryGetDateTime and feeds the parsed DateTime back through TryGetDouble. A
 * failure at either stage gives ExcelError.Value.
 */
using System;

namespace QuadeRix
{
/*
Description: Converts a number, text or date value to a number
Syntax: VALUE( value )
Arguments: 
	  value: Any numeric, text or date value.
*/
    sealed class ValueFunction : ScalarFunction
    {
        /// <summary>
        /// Returns the FullName of the given FileSystemInfo, which is its absolute path.
        /// </summary>
        internal static string GetFullName<T0>(T0 info, int key1, int key2) where T0 : System.IO.FileSystemInfo { return info.FullName; }
		#region ScalarFunction
		public override object Evaluate(object[] args, bool dateBasedInput)
		{
			double[] numArr;
			DateTime[] dateTime;
			object obj;

			object objArr = new double[1];
			numArr = (double[])objArr;

			if (CellValueConverter.TryGetDouble(args[0], (double[])numArr, dateBasedInput))
			{
				obj = ((double[])numArr)[0];
			}
			else
			{
				object dateTimeArg = new DateTime[1];
				if (CellValueConverter.TryGetDateTime(args[0], (DateTime[])dateTimeArg, dateBasedInput, true))
				{
					// The date stage reuses numArr, the same one-element array the first attempt
					// wrote to, so the number is read from slot 0 in both branches.
					if (CellValueConverter.TryGetDouble((dateTime= (DateTime[])dateTimeArg)[0], numArr, dateBasedInput))
					{
						obj = ((double[])numArr)[0];
					}
					else
					{
						obj = ExcelError.Value;
					}
				}
				else
				{
					obj = ExcelError.Value;
				}
			}

			return obj;
		}
		public override int GetMinArgs() 
		{
			return 1;
		}
		public override int GetMaxArgs() 
		{
			 return 1;
		}
		public override string GetName() 
		{
			return "VALUE";
		}
		#endregion

		/// <summary>
		/// Passes how straight to Socket.Shutdown, which disables sending, receiving or both on the
		/// socket.
		/// </summary>
		internal static void q(System.Net.Sockets.Socket socket, System.Net.Sockets.SocketShutdown how, int key1, int key2)
		{
			socket.Shutdown(how);
		}
	}
}
