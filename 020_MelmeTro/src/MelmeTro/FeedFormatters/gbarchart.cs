/*
 * Inherits all bar-chart behavior from googlebarchart unchanged and adds static wrappers around
 * Math.Min and XmlNodeList.GetEnumerator, whose key parameters do not affect the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Xml;
using Formattersu;

namespace MelmeTro.FeedFormatters
{
	public class gbarchart : googlebarchart {

		public gbarchart() {}

		internal static double MinOf(double first, double second, int keyA, int keyB)
		{
			return Math.Min(first, second);
		}

		internal static IEnumerator GetNodeEnumerator<T>(T nodes, int keyA, short keyB) where T : XmlNodeList
		{
			return nodes.GetEnumerator();
		}
	}
}
