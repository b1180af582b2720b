/*
 * Turns numeric error codes into fixed English messages and wraps them in plain Exception objects.
 * GenNewError asks GetExceptionMessage for the text, and the caller decides whether to throw. The
 * codes cover command timeout, connection state, data reader state, SQL and table-schema rules,
 * and offline execution.
 */
using System;

namespace DbOperations {
	/// <summary>
	/// This class creates errors from numeric codes so we can throw custom errors
	/// </summary>
	internal sealed class Helper {
		/// <summary>
		/// Both methods are static, so no instance is needed to use them.
		/// </summary>
		public Helper() {}

		///<summary>
		///Creates a new error based on a numeral code
		///</summary>
		///<param name="inErrorCode">An error number</param>
		internal static Exception GenNewError (int inErrorCode) {

			// GenNewError(201) gives an Exception whose Message is "Cannot execute a command on a
			// closed connection."; it is only returned, and the caller must throw it.
			Exception genNewError = new Exception(GetExceptionMessage(inErrorCode));
			return genNewError;
		}

		/// <summary>
		/// This can be called on its own when only the text is wanted, without building an
		/// exception.
		/// </summary>
		internal static string GetExceptionMessage (int inErrorCode) {

			string errorMsg;
		
			// A code must match exactly, so a nearby number such as 202 falls through to default.
			switch (inErrorCode) {
				case 101:
					errorMsg = "The command could not be executed within the specified timeout.";
					break;

				case 200:
					errorMsg = "The connection is already open.";
					break;

				case 201:
					errorMsg = "Cannot execute a command on a closed connection.";
					break;
				
				case 240:
					errorMsg = "You must specify a connection object before executing the command.";
					break;

				case 300:
					errorMsg = "Cannot read a closed data reader.";
					break;

				case 301:
					errorMsg = "Cannot access values on result set without calling Read() at least once.";
					break;

				case 302:
					errorMsg = "Cannot read past the last record in the result set.";
					break;

				case 401:
					errorMsg = "Unable to resolve the function name.";
					break;

				case 402:
					errorMsg = "Cannot execute the command. SQL join is not supported.";
					break;

				case 403:
					errorMsg = "SQL Server requires OrderBy clause to be set when Limit is used.";
					break;

				case 404:
					errorMsg = "The cache database selected does not support for renaming a table.";
					break;

				case 405:
					errorMsg = "The primary key must be specified to make changes.";
					break;

				case 406:
					errorMsg = "The auto-increment field must be a primary key.";
					break;

				case 407:
					errorMsg = "The table can only have one auto-increment field.";
					break;

				case 408:
					errorMsg = "The auto-increment field must be an integer.";
					break;

				case 409:
					errorMsg = "The table can only have one primary key when there is a auto-increment field.";
					break;

				case 450:
					errorMsg = "The specified command cannot be executed when offline.";
					break;

				// Any unlisted code, including zero or a negative value, gets an empty message, so
				// GenNewError still returns an Exception but with no text.
				default:
					errorMsg = "";
					break;
			}

			return errorMsg;
		}
	}
}
