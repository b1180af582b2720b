using MelmeTro;

using System;
using System.Data;
using System.Text.RegularExpressions;

using Microsoft.VisualBasic;

namespace FormulaEngine {
/**
* <strong>MatchRule</strong> is a wrapper class of metadata about a rsb:match [else] tag.
*/
internal sealed class MatchRule : ElementHandlerBase, IConditional {
/** The else element. */
private ElementHandlerBase elseElement = null;
/** Reference to the script node. */
private XmlNode  node = null;
/** The pattern expression. */
private FormatParser patternExpr = null;
/** Reference the Pattern. */
private Regex regex = null;
/** The value expression. */
private FormatParser valueExpr = null;
/** The match type: 0 exact, 1 glob, 2 regex. */
private int matchType = 0;
/** Specifies exact, glob or regex*/
	private string   typeName  = "exact";

/**
* Creates a new MatchRule instance.
*/
public MatchRule(XmlNode element) : base() {
	node = element;
	this.elseElement = null;

	ArrayListCursor cursor = node.attributes.CreateCursor();

	while (cursor.IsAtEnd()) {
		XmlAttribute2  attribute = (XmlAttribute2) cursor.NextItem();
		string   name = attribute.GetLocalName();
		string   value = attribute.GetValue();
		if (TextHelper.EqualsIgnoreCase(name, "pattern")) {
			patternExpr = new FormatParser(value, node);
		} else if (TextHelper.EqualsIgnoreCase(name, "type")) {
			typeName = value;
		} else if (TextHelper.EqualsIgnoreCase(name, "value")) {
			valueExpr = new FormatParser(value, node);
		} else {
			throw new LocatedScriptException("rsb:match", "Unknown attribute " + name + ".", node);
		}
	}

	if (valueExpr == null || patternExpr == null) {
		throw new LocatedScriptException("rsb:match", "The attribute 'value' & 'pattern' must be specified for a rsb:match.", node);
	}

	if (this.typeName.Equals("exact")) {
		matchType = 0;
	} else if (this.typeName.Equals("glob")) {
		matchType = 1;
	} else if (this.typeName.Equals("regex")) {
		matchType = 2;
	} else {
		throw new LocatedScriptException("rsb:match", "The attribute 'type' can only be 'exact', 'glob' or 'regex'.", node);
	}
}

/**
* Runs the children when the value matches, otherwise the else element.
* @param context The feed context.
*/
public void Apply(FeedContext context) {
	context.ExecuteDeferred();
	context.SetPosition(node.ordinal);
	bool matched = false;
	string value  = valueExpr.Evaluate(context);
	string  pattern   = patternExpr.Evaluate(context);

	switch (matchType) {
		case 0:
			if (pattern.Equals(value)) {
				matched = true;
			}
			break;
		case 1:
			if (WildcardMatcher2.IsMatch(value, pattern)) {
				matched = true;
			}
			break;
		case 2:
			if (regex == null || patternExpr.HasFormatters()) {
				regex = new Regex(pattern);
			}
			Match match = regex.Match(value);
			if (match.Success) {
				matched = true;
			}
			break;
	}

	if (matched) {
		ObjectList3 children = node.GetChildren();
		ArrayListCursor cursor = children.CreateCursor();
		while (cursor.IsAtEnd()) {
			XmlNode child = (XmlNode) cursor.NextItem();
			ElementHandlerBase handler = (ElementHandlerBase) child.userData;
			if (handler != null) {
				handler.Apply(context);
			}
		}
	} else {
		if (this.elseElement != null) {
			this.elseElement.Apply(context);
		}
	}
}

public void SetElse(XmlNode child) {
	if (child.userData is ElseElement) {
		node.RemoveChild(child);
		this.elseElement = (ElseElement) child.userData;
	}
}

/**
* Deparses the current script.
* @return A string containing the deparsed Script.
*/
public string Describe() {
	string text = "";
	ObjectList3 children = node.GetChildren();
	ArrayListCursor  cursor = children.CreateCursor();
	while (cursor.IsAtEnd()) {
		XmlNode child = (XmlNode) cursor.NextItem();
		ElementHandlerBase handler = (ElementHandlerBase) child.userData;
		if (handler != null) {
			text += handler.Describe();
		}
	}

	if (this.elseElement != null && this.elseElement.Describe().Length > 0) {
		text = text + "else(" + this.elseElement.Describe() + ")";
	}
	return text;
}
}
}
