/*
 * Copies attribute values from one feed item to another as a map string directs. The constructor
 * turns the from, to and map attributes into expressions. Apply evaluates them, finds the input
 * item, and gets or creates the output item. It then parses the map into a key/value table, which
 * is kept and reparsed only on first use or when the map expression has formatters. Each pair then
 * writes input values to the output item under numbered names.
 */
using MelmeTro;

using System;
using System.Data;

using Microsoft.VisualBasic;

namespace FormulaEngine {
/**
* <strong>MapRule</strong> is a wrapper class of metadata about a rsb:map tag.
*/
internal sealed class MapRule : ElementHandlerBase {
/** The input item expression. */
private FormatParser inputExpr = null;
/** The map expression. */
private FormatParser mapExpr = null;
/** Reference to the script node. */
private XmlNode  node = null;
/** The output item expression. */
private FormatParser outputExpr = null;

/** The input item. */
internal AttributeItem       InputItem = null;
/** The mapping table parsed from the map expression. */
internal ObjectTable       Mapping          = null;
	/** The map text that was last parsed. */
	internal string   MapText          = null;
/** The output item. */
internal  AttributeItem       OutputItem = null;

/**
* Creates a new MapRule instance.
*/
public MapRule(XmlNode element) : base() {
	node = element;

	ArrayListCursor cursor = node.attributes.CreateCursor();

	while (cursor.IsAtEnd()) {
		XmlAttribute2 attribute = (XmlAttribute2) cursor.NextItem();
		string  name = attribute.GetLocalName();
		string  value = attribute.GetValue();
		// Names are matched loosely: any attribute starting with in, such as input, sets the input
		// expression, and any starting with out sets the output one.
		if (name.Equals("from") || name.StartsWith("in")) {
			this.inputExpr = new FormatParser(value, node);
		} else if (name.Equals("to") || name.StartsWith("out")) {
			this.outputExpr = new FormatParser(value, node);
		} else if (name.Equals("map")) {
			this.mapExpr = new FormatParser(value, node);
		} else {
			throw new LocatedScriptException("rsb:map", "Unknown attribute \"" + name + "\".", node);
		}
	}

	if (this.inputExpr == null || this.outputExpr == null || this.mapExpr == null) {
		throw new LocatedScriptException("rsb:map", "The \"from\", \"to\" and \"map\" attributes must be specified.", node);
	}
}

private void CopyValues(string sourceName, string targetName, AttributeItem source, AttributeItem target) {
	ObjectList3 values = source.FindValues(sourceName, true);
	if (values == null) {
		return;
	}

	ObjectList3 copies = new ObjectList3();
	for (int index = 0; index < values.CountItems(); index++) {
		copies.Add(values.GetObject(index));

		OutputItem.SetAttr(targetName + "#" + (index + 1), (string) values.GetObject(index));
	}
}

/**
* Loads data from the input to the output tables.
* @param context The feed context.
*/
public void Apply(FeedContext context) {
	context.ExecuteDeferred();
	context.SetPosition(node.ordinal);
	InputItem = context.GetItem(this.inputExpr.Evaluate(context));

	if (InputItem == null) {
		throw new LocatedScriptException("rsb:map","The input item "+this.inputExpr.Evaluate(context)+" could not be found.",node);
	}

	OutputItem = context.GetOrCreateItem(outputExpr.Evaluate(context));

	if (MapText == null || mapExpr.HasFormatters()) {
		MapText = mapExpr.Evaluate(context);
		Mapping = new ObjectTable();

		string key = null;
		string token = "";

		int keyState   = 1;
		int valueState  = 2;
		int state = 1;
		int index = 0;

		while (index < MapText.Length) {
			char current = MapText[index];
			// Letters, digits and : @ # _ * build a token; any other character, such as a space or
			// the - and > of an arrow, only ends it, so 'rss:title -> title' yields the tokens
			// rss:title and title.
			if ((current >= 'A' && current <= 'Z') || ( current >= 'a' && current <= 'z') || (current >= '0' && current <= '9') || ':' == current || '@' == current || '#' == current || '_' == current || '*' == current) {
				token = token + current;
			} else if (!token.Equals("")) {
				// Tokens alternate between key and value, and every second token completes a pair
				// stored under the token before it.
				if (state == keyState) {
					state = valueState;
					key   = token.ToString();
					token = "";
				} else {
					state = keyState;  
					Mapping.Exchange(key, token); 
					token = "";
				}
			}
			index++;
		}

		// A leftover token in key state, as in 'a b c', or a key left without a value, as in 'a b
		// c ', means an odd token count and is rejected.
		if (!token.Equals("")) {
			if (state != valueState) {
				throw new LocatedScriptException("rsb:map", "Invalid map string.", node);
			}

			Mapping.Exchange(key, token); 
		} else {
			if (state == valueState) {
				throw new LocatedScriptException("rsb:map", "Invalid map string.", node);
			}
		}

	}

	bool aggregate = false;
	ArrayListCursor keys = Mapping.KeyList();
	while (keys.IsAtEnd()) {
		// The aggregate flag is checked at the top of the next pass, so any pair following a
		// starred one in the table's key order raises this error.
		if (aggregate) {
			throw new LocatedScriptException("rsb:map", "The map can have only one mapping if an aggregate map (foo:* -> bar:*) is used.", node);
		}

		string source = (string) keys.NextItem();
		string target = (string) Mapping.Lookup(source);

		int sourceStar = source.IndexOf("*");
		int targetStar = target.IndexOf("*");

		if (targetStar != -1) {
			aggregate = true;
			if (sourceStar == -1) {
				throw new LocatedScriptException("rsb;map", "If the source maps to more than one attribute, the destination cannot be a single attribute.", node);
			}

			// For a starred pair, the new name keeps the key's text before its * and the input
			// name's text from the value's * position on; with key out:* and value in:*, input
			// name in:x becomes out:x.
			ObjectList3 names = InputItem.SelectValues(target);
			for (int position = 0; position < names.CountItems(); position++) {
				string mapped = "";
				mapped += TextHelper.Slice(source, 0, sourceStar);
				string name = (string) names.GetObject(position);
				mapped += TextHelper.Tail(name, targetStar);

				CopyValues(name, mapped, InputItem, OutputItem);
			}
		} else {
			// A plain pair reads the value name from the input and writes under the key name, so
			// the map 'title rss:title' copies rss:title values into title#1, title#2 and so on.
			CopyValues(target, source, InputItem, OutputItem);
		}
	}
}

public string Describe() {
	string text = "";
	return text;
}
}
}
