/*
 * Lets formatters that handle one value accept the array calling form by requiring exactly one
 * element and forwarding it to the subclass's Format override.
 */
using MelmeTro;
using System;

namespace MelmeTro.Formatters
{
	//
	//		Single Value Formatter - all these formaters will take one value
	//                               and return another...
	//
	public abstract class SingleValueFormatter
	{
		public abstract string Format(string aval, string[] param);

		public string Format(string[] aval, string[] param)
		{
			try
			{
				if (aval.Length > 1)
				{
					throw new RSBException(GetType().Name, "This formatter accepts only single valued attributes.");
				}
				else if (aval.Length < 1)
				{
					throw new RSBException(GetType().Name, "Attribute value is required.");
				}
				return Format(aval[0], param);
			}
			catch (Exception ex)
			{
				// Every failure, including those thrown by the override, is rethrown as an
				// RSBException tagged with the concrete type name and carrying the message.
				throw new RSBException(GetType().Name, ex.Message);
			}
		}
	}
}
