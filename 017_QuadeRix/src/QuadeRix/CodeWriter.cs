using System;
using System.Collections.Generic;
using System.Text;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// Writes the source of a compiled script: keywords append their calls, and the writer keeps
	/// the indentation and a stack of context variable names (ctxi, ctxi_1 ...) for nested bodies.
	/// Its static members map a script path to the compiled class, e.g. /help/mft/pg_a.rst to
	/// MelmeTro.help.mft.pg_a_rst.
	/// </summary>
	internal sealed class CodeWriter
	{
		private const string Indentation = "  ";
		private const string ContextPrefix = "ctxi";

		private StringBuilder text = new StringBuilder();
		private Stack<string> contextNames = new Stack<string>();
		private int indentLevel = 0;
		private int tempCounter = 0;
		private int contextCounter = 0;

		public CodeWriter()
		{
			contextNames.Push(ContextPrefix);
		}

		public override string ToString()
		{
			return text.ToString();
		}

		/// <summary>
		/// Starts a nested body: its context gets a new name, which CurrentIndent returns until D
		/// ends the body.
		/// </summary>
		public string NextTempName()
		{
			string name = ContextPrefix + "_" + (++contextCounter);
			contextNames.Push(name);
			return name;
		}

		public string CurrentIndent()
		{
			return contextNames.Peek();
		}

		/// <summary>
		/// Ends the nested body begun by NextTempName; the outer context name is current again.
		/// </summary>
		public string D()
		{
			return contextNames.Pop();
		}

		public string EndBlock()
		{
			return D();
		}

		public string PopScope()
		{
			return D();
		}

		public CodeWriter S()
		{
			return Write(CurrentIndent());
		}

		public CodeWriter WriteContext()
		{
			return S();
		}

		public CodeWriter WriteContextName()
		{
			return S();
		}

		public CodeWriter WriteSourceInfo()
		{
			return S();
		}

		public CodeWriter Indent()
		{
			indentLevel++;
			text.Append(Indentation);
			return this;
		}

		/// <summary>
		/// Lowers the level, never below zero, and takes back one indent unit when the text ends
		/// with one, so the padding just written by NewLine is undone.
		/// </summary>
		public CodeWriter Outdent()
		{
			if (indentLevel > 0)
			{
				indentLevel--;
			}
			if (text.Length >= Indentation.Length && text.ToString(text.Length - Indentation.Length, Indentation.Length) == Indentation)
			{
				text.Length -= Indentation.Length;
			}
			return this;
		}

		public CodeWriter NewLine()
		{
			text.Append("\n");
			for (int i = 0; i < indentLevel; i++)
			{
				text.Append(Indentation);
			}
			return this;
		}

		public CodeWriter EndStatement()
		{
			return Write(";").NewLine();
		}

		public CodeWriter Write(string code)
		{
			if (code != null)
			{
				text.Append(code);
			}
			return this;
		}

		/// <summary>
		/// Writes the text as a line comment.
		/// </summary>
		public CodeWriter WriteLine(string comment)
		{
			return WriteEscaped(comment, "//", "//", "");
		}

		/// <summary>
		/// Writes, as a comment, the script text that the node was read from.
		/// </summary>
		public CodeWriter WriteFieldReference(XPathNode node)
		{
			return WriteLine(node.scope == null ? node.GetName() : node.scope.GetCapturedRange(node.Line, node.Tag));
		}

		public CodeWriter WriteFormat(string format, string[] args)
		{
			return Write(string.Format(format, args));
		}

		public CodeWriter y(string format, string[] args)
		{
			return WriteFormat(format, args);
		}

		public CodeWriter WriteString(string value)
		{
			return WriteEscaped(value, "\"", "  + \"", "\"");
		}

		public CodeWriter WriteQuoted(string value)
		{
			return WriteString(value);
		}

		/// <summary>
		/// Names come from the lower-cased type name and a counter shared by all types, e.g.
		/// String then boolean give string_0 and boolean_1.
		/// </summary>
		public string NextUniqueName(string typeName)
		{
			return typeName.ToLower() + "_" + (tempCounter++);
		}

		/// <summary>
		/// Declares a new instance of the type and returns the name of the variable.
		/// </summary>
		public string DeclareInstance(string typeName, object[] args)
		{
			string name = NextUniqueName(typeName);
			Write(typeName).Write(" ").Write(name).Write(" = ");
			WriteArguments(typeName, args).EndStatement();
			return name;
		}

		public string b(string typeName, object[] args)
		{
			return DeclareInstance(typeName, args);
		}

		/// <summary>
		/// Writes a constructor call with "new", except for this and super. Strings are written as
		/// literals, except the two accessor calls getFileBeingParsed() and getWorkingDirectory();
		/// booleans are lower-cased, a declared variable is written by its name and other values
		/// are written as they print.
		/// </summary>
		public CodeWriter WriteArguments(string typeName, object[] args)
		{
			if (typeName != "this" && typeName != "super")
			{
				text.Append("new ");
			}
			text.Append(typeName).Append("(");
			for (int i = 0; args != null && i < args.Length; i++)
			{
				if (i > 0)
				{
					text.Append(", ");
				}
				object arg = args[i];
				if (arg == null)
				{
					Write("null");
				}
				else if (arg is string || arg is FormatParser)
				{
					string value = Convert.ToString(arg);
					if (value == "getFileBeingParsed()" || value == "getWorkingDirectory()")
					{
						Write(value);
					}
					else
					{
						WriteString(value);
					}
				}
				else if (arg is bool)
				{
					Write(Convert.ToString(arg).ToLower());
				}
				else if (arg is ParseBuffer)
				{
					// A variable that the generated code declared is passed by its name.
					Write(((ParseBuffer)arg).Text);
				}
				else
				{
					text.Append(arg);
				}
			}
			text.Append(")");
			return this;
		}

		public CodeWriter q(string typeName, object[] args)
		{
			return WriteArguments(typeName, args);
		}

		public CodeWriter WriteNewInstance(string typeName, object[] args)
		{
			return WriteArguments(typeName, args);
		}

		public CodeWriter WriteFields(string typeName, object[] args)
		{
			return WriteArguments(typeName, args);
		}

		public CodeWriter WriteConstructor(string typeName, object[] args)
		{
			return WriteArguments(typeName, args);
		}

		/// <summary>
		/// Takes back the last count characters; count must not exceed the length written.
		/// </summary>
		public CodeWriter RemoveLast(int count)
		{
			text.Length -= count;
			return this;
		}

		public CodeWriter X(int count)
		{
			return RemoveLast(count);
		}

		public static string ToClassPath(string path)
		{
			return ToDottedName(path, false);
		}

		public static string ToClassNameSimple(string path)
		{
			return ToDottedName(path, false);
		}

		public static string ToClassName(string path, bool lowerCaseRoot)
		{
			return ToDottedName(path, lowerCaseRoot);
		}

		/// <summary>
		/// Turns a script path into the namespace of its compiled class under a fixed root. The
		/// file name is left out, and ".." drops the part before it, e.g. a/b/../c/x.rsb becomes
		/// MelmeTro.a.c; the app root "~" adds nothing.
		/// </summary>
		public static string ToDottedName(string path, bool lowerCaseRoot)
		{
			string[] parts = path.Replace("\\", "/").Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			List<string> names = new List<string>();
			names.Add(lowerCaseRoot ? "melmetro" : "MelmeTro");
			for (int i = 0; i < parts.Length - 1; i++)
			{
				if (parts[i] == "..")
				{
					if (names.Count > 0)
					{
						names.RemoveAt(names.Count - 1);
					}
				}
				else if (parts[i] != "~" && parts[i] != ".")
				{
					names.Add(ToIdentifier(parts[i]));
				}
			}
			return string.Join(".", names.ToArray());
		}

		public static string ToClassNameFromFile(string path)
		{
			return GetClassName(path);
		}

		public static string GetClassName(string path)
		{
			string[] parts = path.Replace("\\", "/").Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
			{
				throw new RSBException("", "Cannot get class name from filename: " + path);
			}
			return ToIdentifier(parts[parts.Length - 1]);
		}

		/// <summary>
		/// Replaces '.', ':' and '-' with '_', e.g. api-event.rst becomes api_event_rst.
		/// </summary>
		public static string ToIdentifier(string name)
		{
			return name.Replace(".", "_").Replace(":", "_").Replace("-", "_");
		}

		/// <summary>
		/// Writes the value as an escaped literal. A newline closes the current piece and goes on
		/// on a new line after the continuation text, so a text of several lines becomes a chain
		/// of joined literals or a run of comment lines.
		/// </summary>
		private CodeWriter WriteEscaped(string value, string prefix, string continuation, string suffix)
		{
			if (value == null)
			{
				return Write("null");
			}
			text.Append(prefix);
			foreach (char c in value)
			{
				switch (c)
				{
					case '"':
					case '\\':
						text.Append('\\').Append(c);
						break;
					case '\b':
						text.Append("\\b");
						break;
					case '\t':
						text.Append("\\t");
						break;
					case '\n':
						text.Append("\\n").Append(suffix);
						NewLine();
						text.Append(continuation);
						break;
					case '\f':
						text.Append("\\f");
						break;
					case '\r':
						text.Append("\\r");
						break;
					default:
						text.Append(c);
						break;
				}
			}
			text.Append(suffix);
			return this;
		}
	}
}
