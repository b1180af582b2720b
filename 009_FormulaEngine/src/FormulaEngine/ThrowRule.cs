using System;
using System.Data;
using System.Xml;
using System.Xml.Serialization;

namespace FormulaEngine
{
	/// <summary> implements the rsb:throw tag. </summary>
    internal sealed class ThrowRule : ElementHandlerBase
    {
        /// <summary>
        /// Stores the error code of the exception being thrown.
        /// </summary>
		private FormatParser codeFormat;
		/// <summary>
		/// Stores the error description of the exception being thrown.
		/// </summary>
		private FormatParser descriptionFormat;
		/// <summary>
		/// Stores a detailed error description of the exception being thrown.
		/// </summary>
		private FormatParser detailsFormat;
		/// <summary>
		/// Stores the node for which the rsb:throw was constructed.
		/// </summary>
		private XmlNode node;
		
		/// <summary> Creates a new instace of rsb:throw node with the specified node. </summary>
		public ThrowRule(XmlNode node)
		{
			this.node = node;
			ArrayListCursor cursor = this.node.attributes.CreateCursor();
			while (cursor.IsAtEnd())
			{
				XmlAttribute2 attribute = (XmlAttribute2)cursor.NextItem();
				string name = attribute.GetLocalName();
				string value = attribute.GetValue();
				bool isCode = (name.Equals("code"));
				if (isCode)
				{
					this.codeFormat = new FormatParser(value, this.node);
				}
				else
				{
					// Prefix matching means "desc", "description" or "message" all set the
					// description.
					bool isDescription = (name.StartsWith("desc") || name.StartsWith("mes"));
					if (isDescription)
					{
						this.descriptionFormat = new FormatParser(value, this.node);
					}
					else
					{
						bool isDetails = (name.StartsWith("details"));
						if (isDetails)
						{
							this.detailsFormat = new FormatParser(value, this.node);
						}
						else
						{
							throw new LocatedScriptException("rsb:throw", "Unknown attribute " + name + ".", this.node);
						}
					}
				}
			}

			// The code is required; description and details default to empty formats.
			bool codeMissing = (this.codeFormat == null);
			
			if (codeMissing)
			{
				throw new LocatedScriptException("rsb:throw", "Attribute code must be specified.", this.node);
			}
			
			bool descriptionMissing = (this.descriptionFormat == null);

			if (descriptionMissing)
			{
				this.descriptionFormat = new FormatParser("", this.node);
			}
			
			bool detailsMissing = (this.detailsFormat == null);

			if (detailsMissing)
			{
				this.detailsFormat = new FormatParser("", this.node);
			}
		}
		
		/// <summary> Executes the node.
		/// 
		/// </summary>
		/// <param name="context">The document context that stores all the script data.
		/// </param>
		public void Execute(FeedContext context)
		{
			context.ExecuteDeferred();
			context.SetPosition(node.ordinal);
			// The evaluated code and description build the exception, which always leaves Execute.
			LocatedScriptException error = new LocatedScriptException(this.codeFormat.Evaluate(context), this.descriptionFormat.Evaluate(context), node);
			error.SetDetails(this.detailsFormat.Evaluate(context));
			throw error;
		}
		
		public string ToScript()
		{
			string script = "";
            return script;
        }
    }
}
