using System;

namespace EltaFen
{
	/// <summary>
	/// The CHECK element of the sequence. Check conditionally executes its enclosed statements
	/// if the condition evaulates to true.
	/// </summary>
	
	internal sealed class CheckTag : IfKeyWord
	{
		private Formatter value = null;

		public CheckTag( ConfigNode Parent )
		{
			element = Parent;
			elseBlock = null;

			// Each binding is one tag attribute; any name other than attr, item, action or value
			// is rejected.
			ListCursor Children = (ListCursor)element.bindings.GetCursor();
			while(Children.HasNext()) {
				Cookie Child = (Cookie)Children.Next();
				string name = Child.GetName();
				string text = Child.GetValue();
				if(ByteConverter.EqualsIgnoreCase(name, "attr"))
					attribute = new Formatter(text, element);
				else if(ByteConverter.EqualsIgnoreCase(name, "item"))
					item = new Formatter(text, element);
				else if(ByteConverter.EqualsIgnoreCase(name, "action"))
					action = text;
				else if(ByteConverter.EqualsIgnoreCase(name, "value"))
					this.value = new Formatter(text, element);
				else
					throw new LocatedRsbException("rsb:check", "Unknown attribute " + name + ".", element);
			}

			// A literal 'value' bypasses this operator; it applies only to the 'attr' form, which
			// tests that the attribute has a value.
			operatorName = "hasvalue";

			// Exactly one of 'attr' or 'value' must be given; either missing or both present
			// throws here.
			if(attribute == null && this.value == null)
				throw new LocatedRsbException("rsb:check", "Attribute 'attr' or 'value' must be specified for rsb:check.", element);
			if(this.value != null && attribute != null)
				throw new LocatedRsbException("rsb:check", "If 'value' is specified 'attr' may not be specfied in rsb:check.", element);
		}

		protected internal override bool EvaluateCondition(BusContext Conn) {
			return IsValueTrue(this, Conn);
		}
		
		/// <summary>
		/// Determines is the condition holds. If the condition obtains, the children of
		/// this node are executed.
		/// </summary>
		/// <param name="Ele">The CHECK element</param>
		/// <param name="Conn">The context object</param>
		/// <returns>Whether or not the check condition obtains</returns>
		public static bool IsValueTrue(CheckTag Ele, BusContext Conn) {
			// With no literal value the inherited attribute expression decides the result.
			if(Ele.value == null)
				return IfKeyWord.EvaluateExpression(Ele, Conn);
			else {
				// A literal value is true unless it evaluates to the empty string or to "false" in
				// any letter case, so "0" or "no" still count as true.
				string tempVal = (string)Ele.value.EvaluateRuntime(Conn);
				return (tempVal != "" && !ByteConverter.EqualsIgnoreCase(tempVal, "false"));
			}
		}

		/// <summary>
		/// Constructor used internally to create tags in generated code.
		/// </summary>
		/// <param name="Attr">The name of the attribute to check</param>
		/// <param name="Item">The item to search in</param>
		/// <param name="Op">The operation to perform on the attribute</param>
		/// <param name="Action">What to perform if the condiion obtains</param>
		/// <param name="Commands">The tags to perform if the condition obtains</param>
		/// <param name="Value">The value to check for</param>
		public CheckTag(string Attr, string Item, string Op, string Action, string Commands, string BlockText, string Value) :
			base(Attr, Item, Op, Action, Commands, BlockText) {
			// Generated code has no configuration node, so the formatter is built without one.
			if(Value != null)
				this.value = new Formatter(Value, (ConfigNode)null);
		}

		protected internal override void EmitHeader(CodeWriter builder) {
			// The emitted call passes the literal value last so the runtime check can take the
			// same literal branch.
			builder.Write("if (RSBCheckKeyWord.Exec(")
				.WriteCall("RSBCheckKeyWord", new object[] { item, attribute, operatorName, commands, expression, action, this.value })
				.Write(", ").Pop().Write(")) {")
				.NewLine().Indent();
		}

		internal sealed class AttributeSlots
		{
			internal BigNumber Primary;
			internal BigNumber Secondary;

			internal AttributeSlots() {
			}
		}
	}
}
