using System.Data;
using System.Xml;
using System.Xml.Serialization;

namespace FormulaEngine
{
	/// <summary> Implements the param tag. </summary>
    internal sealed class ParameterRule : ElementHandlerBase
    {
        /// <summary>
        /// Stores the node for which the param is being constructed.
        /// </summary>
        private XmlNode node;
		/// <summary>
		/// Stores the type of the paramater.
		/// </summary>
		private string paramType = "";
		/// <summary>
		/// Stores the default value of the param.
		/// </summary>
		private string defaultValue = null;
		/// <summary>
		/// Stores the line where the param occurs.
		/// </summary>
		private int lineNumber = - 1;
		/// <summary>
		/// Stores the reserved value of the node.
		/// </summary>
		private int reserved = - 1;
		
		/// <summary> Constructs a new instance of the node with the specified node. </summary>
		public ParameterRule(XmlNode node)
		{
			// Only type and value are kept; other attribute names are ignored without error.
			this.node = node;
			lineNumber = this.node.lineNumber;
			reserved = this.node.reservedA;
			// Builds the parent's handler before reading this node's attributes.
			KeywordFactory.CreateHandler(this.node.GetParent());
			ArrayListCursor cursor = node.attributes.CreateCursor();
			while (cursor.IsAtEnd())
			{
				XmlAttribute2 attribute = (XmlAttribute2)cursor.NextItem();
				string name = attribute.GetLocalName();
				string value = attribute.GetValue();
				bool isType = (TextHelper.EqualsIgnoreCase(name, "type"));
				if (isType)
				{
					// Type names are compared case-insensitively; if repeated, the last one wins.
					this.paramType = value;
				}
				else
				{
					bool isValue = (TextHelper.EqualsIgnoreCase(name, "value"));
					if (isValue)
					{
						this.defaultValue = value;
					}
				}
			}
		}
		
		/// <summary> Executes the node.
		/// 
		/// </summary>
		/// <param name="context">The document context that stores all the script data.
		/// </param>
		public void Execute(FeedContext context)
		{
		}
		
		public string ToScript()
		{
			string script = "";
            return script;
        }
    }
}
