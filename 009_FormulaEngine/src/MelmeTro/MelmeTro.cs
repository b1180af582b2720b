/*
 * Declares contracts for custom functions evaluated over argument arrays, and for named items
 * whose string attributes can be read, set and listed.
 */
using System;
using System.Deployment.Internal;
using System.Xml.XPath;

namespace MelmeTro
{
	//a custom function provider.
	public interface ICustomFunction
	{
		object Evaluate(object[] args);
	}

	public interface RSBBasicItem
	{
		String GetAttr(string name);
		String SetAttr(string name, string value);
		String[] ListAttrs(); 
		String GetName(); 
	}
}
