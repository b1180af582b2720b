/*
 * Models the root connector element of a parsed script document. The constructor refuses a
 * connector that has a parent, puts each attribute either into Language or into the properties map
 * under a fixed key, and throws on any attribute it does not recognise. A connector cannot run by
 * itself. AddChild collects the script blocks nested in it and hands its language down to them.
 */
using System;
using MelmeTro;

namespace App.Metadata
{
	internal sealed class ConnectorBlock : ScriptBlock, IRsbElement, IRsbContainer
	{
		#region internal data
		private XmlNode rsb;
		public DatePartMap properties = new DatePartMap();
		#endregion

		public ConnectorBlock(XmlNode ele) 
		{
			rsb = ele;
			
			// Check for errors.
			if (rsb.GetParent() != null)
			{
				throw new ScriptException("rsb:connector", "rsb:connector should be the root CXMLElement.", rsb);
			}
		
			// Parse our attribtues.
			int c = 0;
			for (ObjectEnumerator elements = rsb.Attributes.CreateEnumerator(); elements.HasNext(); c++)
			{
				XmlAttribute att = (XmlAttribute)elements.NextItem();
				String name = att.GetLocalName();
				String val = att.GetValue();
				if (StringHelper.ut(name, "version"))
				{
					properties.ue("version", val);
				}
				else if (name.StartsWith("lang"))
				{
					this.Language = val;
				}
				else if (name.Equals("company"))
				{
					properties.ue("company", val);
				}
				else if (name.StartsWith("copy"))
				{
					properties.ue("copyright", val);
				}
				else if (name.StartsWith("trade"))
				{
					properties.ue("trademark", val);
				}
				else if (name.Equals("title"))
				{
					properties.ue("title", val);
				}
				else if (name.StartsWith("key"))
				{
					properties.ue("keywords", val);
				}
				else if (name.StartsWith("desc"))
				{
					properties.ue("description", val);
				}
				else if (name.Equals("url"))
				{
					properties.ue("url", val);
				}
				else
				{
					throw new ScriptException("rsb:connector", "Unknown attribute \"" + name + "\".", rsb);
				}
			}
		}

		/*
		Calls to generate or validate this element.
		*/
		public override void Execute(RequestContext req)
		{
			throw new RSBException("rsb:script_connector", "MelmeTro connectors cannot be executed by themselves, execute the operation inside.");
		}

		/*
		  Calls to add onto or combine this element to another existing XML tree.
		*/
		public override void AddChild(XmlNode newele)
		{
			if (newele.UserData is ScriptBlock)
			{
				ScriptBlock script = (ScriptBlock)newele.UserData;
				children.AddItem(script);
				// A child keeps its own language only when the connector has none; otherwise the
				// connector's value replaces it.
				if (this.Language != null)
				{
					script.Language = this.Language;
				}	
			}
		}
	}
}
