/*
 * Turns a map processing instruction into attribute copies between two items. The constructor
 * reads the from/in, to/out and map attributes into format parsers, and WriteTo hands off to
 * ApplyMap. ApplyMap looks up the input item, creates the output item, parses the map text into a
 * name table and copies values through MapAttributes. The parsed table and its source text are
 * kept in mapping and mapString so later runs can reuse them. Compile emits a call that carries
 * the same three parsers instead of running them.
 */
using System;
using System.Collections;

using MelmeTro;

namespace QuadeRix {
  /// <summary>
  /// Processing instruction to map certain attributes to certain output
  /// columns.
  /// Supported attributes:
  ///   * from (or in): the item to read the attributes from
  ///   * to (or out): the item to write the attributes to
  ///   * map: pairs of attribute names (format: "foo -> bar | baz:* -> foobar:*") where the first name of each pair is written with the values of the second; a '*' maps all matching attributes.
  /// </summary>
  internal sealed class MapElement : ISyntaxVisitor {
    private FormatParser source;
    private XPathNode node;
    
    /// <summary>
    /// Parsed map: each key is the attribute name written to the output item, and each value is the
    /// name read from the input item; null until ApplyMap first runs.
    /// </summary>
    internal ObjectTable mapping = null;
    internal string mapString = null;

    private ConnectorBase4.ChannelPair parsers = new ConnectorBase4.ChannelPair();

    public MapElement (XPathNode element) {
      node = element;

      // Attribute names match case-insensitively, a later from/in or to/out overrides an earlier
      // one, and any other name throws.
      for (ListCursor attrs = node.Namespaces.GetIterator();attrs.HasNext();) {
        ServerEntry attr = (ServerEntry)attrs.Next();
        string attrName = attr.GetKey();string attrValue = attr.GetExtra();

        if (TextCodec.EqualsIgnoreCase(attrName, "from") || TextCodec.EqualsIgnoreCase(attrName, "in")) {
          source = new FormatParser(attrValue, node);
        } else if (TextCodec.EqualsIgnoreCase(attrName, "to") || TextCodec.EqualsIgnoreCase(attrName, "out")) {
          this.parsers.Primary = new FormatParser(attrValue, node);
        } else if (TextCodec.EqualsIgnoreCase(attrName, "map")) {
          this.parsers.Secondary = new FormatParser(attrValue, node);
        } else {
          throw new RsbScriptException("rsb:map", "Unknown attribute \"" + attrName + "\".", node);
        }
      }

      if (source == null || parsers.Primary == null || parsers.Secondary == null) {
        throw new RsbScriptException("rsb:map", "The \"from\", \"to\" and \"map\" attributes must be specified.", node);
      }
    }
    
    /// <summary>
    /// Reads every value of the input attribute name and writes them to target as numbered copies
    /// of mask, starting at 1; for example two values of bar with mask foo give foo#1 and foo#2. If
    /// the values list is not an UntypedList, nothing is written.
    /// </summary>
    private static void MapAttributes (string name, string mask, ChannelInfo item, ChannelInfo target) {
			ArrayList values = item.FindValues(name, true);
			if (values as UntypedList == null) {
				//error getting the list of input attributes to map
				return;
			} else {
				for (int i = 0; i < ((UntypedList)values).CountItems() ; i++) {
	        target.AddAttribute(mask + "#" + (i + 1), (string) ((UntypedList)values).GetAt(i));
				}
			}
	
    }
    
    public void WriteTo (ScriptContext ctx) {
      ctx.Finish();
			ctx.SetLevel(node.Position);
			MapElement.ApplyMap(this, ctx);
    }

    public static void ApplyMap (MapElement map, ScriptContext ctx) {
      object input = ctx.LookupItem(map.source.EvaluateRequired(ctx));

      if (input as ChannelInfo == null) {
        throw new RsbScriptException("rsb:map", "The input item " + map.source.EvaluateRequired(ctx) + " could not be found.", map.node);
      }

      object output = ctx.CreateItem(map.parsers.Primary.EvaluateRequired(ctx));

      // The map text is parsed on the first call and again whenever the map parser HasFormatters;
      // otherwise the table built earlier is reused.
      if (map.mapString == null || map.parsers.Secondary.HasFormatters()) {
        map.mapString = map.parsers.Secondary.EvaluateRequired(ctx);
        map.mapping = new ObjectTable();
    
        string key = null;
        string token = "";

        int KEY_TOKEN = 1;
        int VALUE_TOKEN = 2;
        int state = KEY_TOKEN;
        int count = 0;

        // Names consist of letters, digits and : @ # _ *; any other character ends the current
        // name and runs of such characters are skipped, so "foo -> bar | baz:* -> foobar:*" yields
        // foo to bar and baz:* to foobar:*.
        for (;count < map.mapString.Length;count++) {
          char c = map.mapString[count];
	    
          if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9')
                || c == ':' || c == '@' || c == '#' || c == '_'
                || c == '*') {
            token = token + c;
          } else if (token != "") {
            // a delimiter ends the current name
            if (state == KEY_TOKEN) {
              state = VALUE_TOKEN;
              key = token;
              token = "";
            } else {
              state = KEY_TOKEN;
              map.mapping.Set(key, token);
              token = "";
            }
          }
        }
        // A leftover name in key state, as in "foo", or a key with no value, as in "foo -> ",
        // leaves the pairs unbalanced and throws.
        if (token != "") {
          if (state != VALUE_TOKEN) {
            throw new RsbScriptException("rsb:map", "Invalid map string.", map.node);
          }
          map.mapping.Set(key, token);
        } else {
          if (state == VALUE_TOKEN) {
            throw new RsbScriptException("rsb:map", "Invalid map string.", map.node);
          }
        }
      }

      bool seenStarInOutput = false;

      for (ListCursor mappingEnum = map.mapping.KeyList();mappingEnum.HasNext();) {
        // Once a star mapping has been handled, any further entry in the table enumeration throws.
        if (seenStarInOutput) {
          throw new RsbScriptException("rsb:map", "The map can have only one mapping if an aggregate map (foo:* -> bar:*) is used.", map.node);
        }

        string srcAttr = (string) mappingEnum.Next();
        string destAttr = (string) map.mapping.Get(srcAttr);
        int starPos = srcAttr.IndexOf('*');
        int starPosOut = destAttr.IndexOf('*');

        if (starPosOut != -1) {
          seenStarInOutput = true;

          if (starPos == -1) {
            throw new RsbScriptException("rsb;map", "If the source maps to more than one attribute, the destination cannot be a single attribute.", map.node);
          }

          // Worked case: for baz:* mapped to foobar:*, starPosOut is 7; a found input name
          // foobar:x becomes mask baz: plus x, so the values of foobar:x are written as baz:x#1
          // and onward.
          UntypedList foundStars = (UntypedList)((ChannelInfo) input).FindChildList(destAttr);
          
          for (int index = 0 ; index < foundStars.CountItems(); index++) {
            string mask = "";

            mask = mask + srcAttr.Substring(0, starPos);
            string foundStar = (string)foundStars.GetAt(index);
            mask = mask + foundStar.Substring(starPosOut);
            MapElement.MapAttributes(foundStar, mask, (ChannelInfo) input, (ChannelInfo) output);
          }
        } else {
          MapElement.MapAttributes(destAttr, srcAttr, input as ChannelInfo, output as ChannelInfo);
        }
	    }
    }
    //Data Holder
    public MapElement (string from, string to, string map) {
      if (from != null) {
        source = new FormatParser(from, (XPathNode)null);
      }
      if (to != null) {
        parsers.Primary = new FormatParser(to, (XPathNode)null);
      }
      if (map != null) {
        parsers.Secondary = new FormatParser(map, (XPathNode)null);
      }
    }
    
    public void Compile (CodeWriter cg) {
      if (node != null) {  
        cg.WriteFieldReference(node).NewLine();
      }
		  cg.Write("RSBMapKeyWord.Exec(").q("RSBMapKeyWord", new object[] { source, parsers.Primary, parsers.Secondary }).Write(", ").S().Write(")").EndStatement();
    }

      internal static object ExecuteReader<T0>(T0 command, int key1, int key2) where T0 : System.Data.Common.DbCommand
      {
          return command.ExecuteReader();
      }
  }
}
