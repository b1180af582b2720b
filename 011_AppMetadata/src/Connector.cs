/*
 * These helpers turn metadata text into usable values: a catalog that picks one item list out of
 * two keyed maps, a static helper that converts between type names, CLR types, DbType values and
 * strings, and a character-by-character state machine that splits a connection string into
 * lowercased key/value pairs. ParseConnectionString calls ConnectionStringParser.NextPair
 * repeatedly and keeps the first value seen for each key. ConvertOrNull runs ResolveType and then
 * ConvertValue, and turns any failure into null. BuildExpressionName walks an IdentityFunction
 * tree recursively and replaces names longer than 15 characters with a hash form.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using MelmeTro;

namespace App.Metadata {
  /// <summary>
  /// Holds two maps of item lists and the pair of lists chosen from them; the choice is made once,
  /// in the constructor, and is not recomputed if the map fields change later.
  /// </summary>
  public class RsbItemCatalog {
  
  //Methods
    public RsbItemCatalog(CacheDefinition context, ItemMap<string, ItemList<RSBItem>> primary, ItemMap<string, ItemList<RSBItem>> secondary, ItemList<NamedValue> namedItems, CacheConnection options){ 
      this.Context = context;
      PrimaryMap = primary;
      SecondaryMap = secondary;
      
      // context.M() is called twice. When it is non-null, the lowercased aee value is the key into
      // both maps: primary gives SelectedItems and secondary gives FallbackItems. When it is null
      // and primary.ux() is not 1, both lists stay null.
      if(context.M() != null)  {
        var key = context.M().aee.ToLower();
        FallbackItems = secondary.uk(key);
        SelectedItems = primary.uk(key);
        
      }  else if((primary.ux()) == 1)  {
        // Only primary.ux() is tested; the secondary map goes through the same last-entry walk
        // whatever its own ux() value is.
        SelectedItems = GetLastList(primary);
        FallbackItems = GetLastList(secondary);
        
      }
      NamedItems = namedItems;
      Options = options;
    }
    /// <summary>
    /// Visits every key that map.uZ() yields and keeps the value for the last one, so the result
    /// depends on the enumerator's key order; an enumerator with no keys gives null.
    /// </summary>
    private ItemList<RSBItem> GetLastList(ItemMap<string, ItemList<RSBItem>> map)  {
      ItemList<RSBItem> last = null;
      ObjectEnumerator keys = map.uZ();
      while(keys.HasNext()) {
        var key = (string)keys.NextItem();
        last = map.uk(key);
        
      }
      ItemList<RSBItem> result = last;
      return result;
    }
    
  //Fields
    public CacheDefinition Context;
    /// <summary>
    /// Null when neither constructor branch applies.
    /// </summary>
    public ItemList<RSBItem> SelectedItems;
    public ItemList<RSBItem> FallbackItems;
    public ItemMap<string, ItemList<RSBItem>> SecondaryMap;
    public ItemMap<string, ItemList<RSBItem>> PrimaryMap;
    public ItemList<NamedValue> NamedItems;
    public CacheConnection Options;
    
  }

  /// <summary>
  /// Static conversion helpers shared by the metadata code; all state is the typeNames alias table
  /// built by the static constructor.
  /// </summary>
  internal class DataTypeHelper {
  
  //Methods
    static DataTypeHelper(){ 
      // Keys must be lowercase because ResolveType lowercases its input before the lookup. Several
      // aliases share a type: "int16" maps to int, not short, and "date" maps to DateTime. "type"
      // maps to System.Type, which ConvertValue treats as a request to resolve the value itself as
      // a type name.
      typeNames = new Dictionary<string, Type>();
      typeNames["string"] = typeof(string);
      typeNames["int"] = typeof(int);
      typeNames["int16"] = typeof(int);
      typeNames["xs:int"] = typeof(int);
      typeNames["integer"] = typeof(int);
      typeNames["xs:integer"] = typeof(int);
      typeNames["int32"] = typeof(int);
      typeNames["long"] = typeof(long);
      typeNames["xs:long"] = typeof(long);
      typeNames["int64"] = typeof(long);
      typeNames["bool"] = typeof(bool);
      typeNames["xs:bool"] = typeof(bool);
      typeNames["boolean"] = typeof(bool);
      typeNames["xs:boolean"] = typeof(bool);
      typeNames["datetime"] = typeof(DateTime);
      typeNames["xs:datetime"] = typeof(DateTime);
      typeNames["date"] = typeof(DateTime);
      typeNames["xs:date"] = typeof(DateTime);
      typeNames["decimal"] = typeof(decimal);
      typeNames["xs:decimal"] = typeof(decimal);
      typeNames["time"] = typeof(TimeSpan);
      typeNames["xs:time"] = typeof(TimeSpan);
      typeNames["double"] = typeof(double);
      typeNames["xs:double"] = typeof(double);
      typeNames["object"] = typeof(object);
      typeNames["type"] = typeof(Type);
      
    }
    /// <summary>
    /// TimeSpan is checked first because its TypeCode is Object and would otherwise become
    /// DbType.Object. Any other Object-coded type, such as Guid, becomes DbType.Object. Types with
    /// no branch, such as char (TypeCode.Char), throw a SystemException.
    /// </summary>
    public static System.Data.DbType ToDbType(Type type)  {
      System.Data.DbType dbType;
        if(type == typeof(TimeSpan))       { dbType = System.Data.DbType.Time; } 
        else if(Type.GetTypeCode(type) == TypeCode.SByte)   { dbType = System.Data.DbType.SByte;    }   
        else if(Type.GetTypeCode(type) == TypeCode.UInt16)  { dbType = System.Data.DbType.UInt16;   }    
        else if(Type.GetTypeCode(type) == TypeCode.UInt32)  { dbType = System.Data.DbType.UInt32;   }    
        else if(Type.GetTypeCode(type) == TypeCode.UInt64)  { dbType = System.Data.DbType.UInt64;   }    
        else if(Type.GetTypeCode(type) == TypeCode.Object)  { dbType = System.Data.DbType.Object;   }    
        else if(Type.GetTypeCode(type) == TypeCode.DBNull)  { dbType = System.Data.DbType.Object;   }   
        else if(Type.GetTypeCode(type) == TypeCode.Boolean) { dbType = System.Data.DbType.Boolean;  }  
        else if(Type.GetTypeCode(type) == TypeCode.Byte)    { dbType = System.Data.DbType.Byte;     }   
        else if(Type.GetTypeCode(type) == TypeCode.Int16)  { dbType = System.Data.DbType.Int16;   }    
        else if(Type.GetTypeCode(type) == TypeCode.Int32)   { dbType = System.Data.DbType.Int32;    }   
        else if(Type.GetTypeCode(type) == TypeCode.Int64)   { dbType = System.Data.DbType.Int64;    }   
        else if(Type.GetTypeCode(type) == TypeCode.Single)  { dbType = System.Data.DbType.Single;   }    
        else if(Type.GetTypeCode(type) == TypeCode.Double)  { dbType = System.Data.DbType.Double;   }    
        else if(Type.GetTypeCode(type) == TypeCode.Decimal) { dbType = System.Data.DbType.Decimal;  }  
        else if(Type.GetTypeCode(type) == TypeCode.DateTime) { dbType = System.Data.DbType.DateTime; }  
        else if(Type.GetTypeCode(type) == TypeCode.String)  { dbType = System.Data.DbType.String;   }    
        else { throw new SystemException("Invalid data type"); }
      return dbType;
    }
    /// <summary>
    /// Null or empty names give string. Otherwise the lowercased name is looked up in typeNames, so
    /// "XS:Int" resolves to int, while a name with no alias, such as "Guid", resolves to string
    /// through the ternary below.
    /// </summary>
    public static Type ResolveType(string name)  {
      if(string.IsNullOrEmpty(name)) {
        var fallback = typeof(string);
        return fallback;
      }
      var key = name.ToLower();
      var found = typeNames.ContainsKey(key) ? typeNames[key] : typeof(string);
      if(found != null) {
        var result = found;
        return result;
      }  else  {
        try {
          found = Type.GetType(name);
          if(found != null) {
            var loaded = found;
            return loaded;
          }
        } catch {
        }
        var defaultType = typeof(string);
        return defaultType;
      }
      
    }
    /// <summary>
    /// The names here do not always match GetTypeName: Byte gives "uint" here but "int" there, and
    /// UInt64 gives "ulong" here but "long" there. Values with no case, including String, Object
    /// and Guid, all give "string".
    /// </summary>
    public static string DbTypeToName(System.Data.DbType dbType)  {
      string name;
      switch (dbType)    { 
         case System.Data.DbType.SByte:      name = "int";         break;
         case System.Data.DbType.UInt16:     name = "uint";        break;
         case System.Data.DbType.UInt32:     name = "uint";        break;
         case System.Data.DbType.UInt64:     name = "ulong";       break;
         case System.Data.DbType.Boolean:    name = "boolean";     break;
         case System.Data.DbType.Byte:       name = "uint";        break;
         case System.Data.DbType.Int16:      name = "int";         break;
         case System.Data.DbType.Int32:      name = "int";         break;
         case System.Data.DbType.Int64:      name = "long";        break;
         case System.Data.DbType.Single:     name = "float";       break;
         case System.Data.DbType.Double:     name = "double";      break;
         case System.Data.DbType.Decimal:    name = "decimal";     break;
         case System.Data.DbType.DateTime:   name = "datetime";    break; 
         case System.Data.DbType.Time:       name = "time";        break;
         default:                            name = "string";      break;
       } 
      return name;
    }
    /// <summary>
    /// Every exception is caught, including an unsupported culture and a parse failure, so a null
    /// result can mean null input, an empty numeric or date input, or a failed conversion.
    /// </summary>
    public static object ConvertOrNull(string value, string typeName, string culture)  {
      try  {
        var type = ResolveType(typeName);
        var converted = DataTypeHelper.ConvertValue(value, type, culture);
        object result = converted;
        return result;
      }  catch(Exception) {
        object none = null;
        return none;
      }
      
    }
    /// <summary>
    /// Null input gives null whatever the type. The culture is resolved before the type switch, so
    /// a bad culture throws even when the target is string.
    /// </summary>
    internal static object ConvertValue(string value, Type type, string culture)  {
      object result;
      if(value == null)  {
        result = null;
      }  else if(type.ToString().Equals("System.Type"))  {
        var resolved = ResolveType(value);
        result = resolved;
      }  else {
        // A null, empty or "invariant" culture (in any case) uses the invariant culture; for
        // example, "1,5" with "de-DE" converts to the double 1.5.
        var provider = System.Globalization.CultureInfo.InvariantCulture;
        if(!string.IsNullOrEmpty(culture) && !culture.ToLowerInvariant().Equals("invariant")) {
          try  {
            provider = System.Globalization.CultureInfo.GetCultureInfo(culture);
          }  catch(Exception) {
            // The original exception is dropped; only the culture text is kept in the new message.
            throw new Exception("The culture setting specified [" + culture + "] is not supported.");
          }
          
        }
        // For Int32, Int64, Decimal, Double, DateTime and TimeSpan, an empty string gives null
        // rather than an error. Types with no case, such as float, short or char, come back as the
        // unchanged input string.
        switch (Type.GetTypeCode(type))    { 
           case TypeCode.Int32:      { if(value.Equals(""))   { result = null; } else result = Convert.ToInt32(value, provider);  } break;
           case TypeCode.Int64:      { if(value.Equals(""))   { result = null; } else result = Convert.ToInt64(value, provider);  } break;
           case TypeCode.Decimal:    { if(value.Equals(""))   { result = null; } else result = Convert.ToDecimal(value, provider);} break;
           case TypeCode.Double:     { if(value.Equals(""))   { result = null; } else result = Convert.ToDouble(value, provider); } break;
           // Dates go through Utility.ParseDateTimeCore with the chosen provider.
           case TypeCode.DateTime: { if(value.Equals(""))  { result = null; } else result = Utility.ParseDateTimeCore(value, false, provider); } break;
           // Booleans never fail: ParseBool maps anything it does not recognise to false.
           case TypeCode.Boolean:    { result = ParseBool(value);   break; }
           // TimeSpan.Parse is called without the provider, so time values do not use the culture
           // setting.
           default:                  { if(type == typeof(TimeSpan)) { if(value.Equals(""))  { result = null; } else { result = TimeSpan.Parse(value); }  } else { result = value; } break; }
         } 
      }
      return result;
    }
    /// <summary>
    /// Type and TimeSpan are tested before the TypeCode checks because both report TypeCode.Object.
    /// Every integer type up to 32 bits, signed or not, gives "int". Char, String and DBNull fall
    /// through to "string". "Type" resolves back to typeof(Type) through ResolveType because of the
    /// lowercase lookup.
    /// </summary>
    public static string GetTypeName(Type type)  {
      string name;
      if(type.Equals(typeof(Type)))          { name = "Type";      }  
      else  if(type.Equals(typeof(TimeSpan)))   { name = "time";      }  
      else if(Type.GetTypeCode(type) == TypeCode.SByte)        { name = "int";       }   
      else if(Type.GetTypeCode(type) == TypeCode.Byte)         { name = "int";       }   
      else if(Type.GetTypeCode(type) == TypeCode.Int16)        { name = "int";       }   
      else if(Type.GetTypeCode(type) == TypeCode.UInt16)       { name = "int";       }     
      else if(Type.GetTypeCode(type) == TypeCode.Int32)        { name = "int";       }   
      else if(Type.GetTypeCode(type) == TypeCode.UInt32)       { name = "int";       }     
      else if(Type.GetTypeCode(type) == TypeCode.Int64)        { name = "long";      }   
      else if(Type.GetTypeCode(type) == TypeCode.UInt64)       { name = "long";      }     
      else if(Type.GetTypeCode(type) == TypeCode.Boolean)      { name = "boolean";   }   
      else if(Type.GetTypeCode(type) == TypeCode.Single)       { name = "float";     }     
      else if(Type.GetTypeCode(type) == TypeCode.Double)       { name = "double";    }     
      else if(Type.GetTypeCode(type) == TypeCode.Decimal)      { name = "decimal";   }      
      else if(Type.GetTypeCode(type) == TypeCode.DateTime)     { name = "datetime";  }     
      else if(Type.GetTypeCode(type) == TypeCode.Object)       { name = "object";    }      
      else                                                  { name = "string";    }
      return name;
    }
    /// <summary>
    /// The flags are the numeric values of the three CommandType members; any other value gives -1.
    /// </summary>
    public static int ToCommandTypeFlag(System.Data.CommandType commandType)  {
      int flag;
      switch (commandType)    { 
         case System.Data.CommandType.Text:              flag = 1;           break;
         case System.Data.CommandType.StoredProcedure:   flag = 4;           break;
         case System.Data.CommandType.TableDirect:       flag = 512;         break;
         default:                                        flag = -1;          break;
       }
      return flag;
    }
    /// <summary>
    /// A plain cast with no check, so any int is accepted and combined flags are kept: 33 gives
    /// SingleResult | CloseConnection.
    /// </summary>
    public static System.Data.CommandBehavior ToCommandBehavior(int flags)  {
      var behavior = (System.Data.CommandBehavior)flags;
      var result = behavior;
      return result;
    }
    /// <summary>
    /// The inverse cast of ToCommandBehavior; combined flags come back as their sum.
    /// </summary>
    public static int FromCommandBehavior(System.Data.CommandBehavior behavior)  {
      var flags = (int)behavior;
      var result = flags;
      return result;
    }
    /// <summary>
    /// Null, empty and whitespace-only text give false. After trimming and lowercasing, "1", "y",
    /// "yes" and "true" give true; every other text, including words such as "on", gives false.
    /// </summary>
    public static bool ParseBool(string text)  {
      bool result;
      if(text == null || text.Length <= 0) {
        result = false;
      }  else {
        text = text.Trim().ToLower();
        if(text.Equals("1") ||     // 1
          text.Equals("y") ||     // Y
          text.Equals("yes") ||   // YES
          text.Equals("true")) {  // TRUE
          result = true;
        }  else if(text.Equals("0") ||   // 0
            text.Equals("n") ||      // N
            text.Equals("no") ||     // NO
            text.Equals("false")) {  // FALSE
          result = false;
        }  else  {
          result = false;
        }
        
      }
      return result;
    }
    /// <summary>
    /// Keys arrive lowercased from ReadKey, so the first occurrence wins regardless of case:
    /// "User=a;user=b" keeps "a". Pairs with a null Name come from trailing separators such as a
    /// final ";" and are skipped. The loop ends when NextPair returns null at the end of the text.
    /// </summary>
    public static DatePartMap ParseConnectionString(string connectionString)  {
      var pairs = new DatePartMap();
      var parser = new ConnectionStringParser(connectionString);
      ConnectionStringPair pair;
      while((pair = parser.NextPair()) != null) {
        if(pair.Name != null && !pairs.ContainsKey(pair.Name)) {
          pairs.ue(pair.Name, pair.Value);
        }
        
      }
      var result = pairs;
      return result;
    }
    ///<summary>
    ///Helper function to locate the first ocurrence of req named children
    ///</summary>
    internal static ColumnValueSpec FindItemNode(Condition condition, string name)  {
      if(condition == null)  {
        return null;
      }
      // Breadth-first search: TakeAt(0) takes the oldest entry, so a match nearer the root wins,
      // and at equal depth the afb side is tried before u. Every node that is not a
      // ComparisonCondition is cast to CompoundCondition, so any other Condition type throws
      // InvalidCastException.
      var pending = new TypedList<Condition>();
      pending.Add(condition);
      while(pending.GetCount() > 0) {
        var current = pending.TakeAt(0);
        if(current is ComparisonCondition) {
          var comparison = (ComparisonCondition)current;
          if(NameMatcher.uZ(comparison.afd.afo, name)) {
            return comparison.aff;
          }
          
        }  else  {
          var compound = (CompoundCondition)current;
          pending.Add(compound.afb);
          pending.Add(compound.u);
        }
        
      }
      return null;
    }
    /// <summary>
    /// Linear scan that returns the first item whose Name matches, or null. name goes through
    /// StringHelper.uS(name, 1) on every pass before NameMatcher.uZ compares it.
    /// </summary>
    internal static NamedValue FindNamedItem(ItemList<NamedValue> items, string name)  {
      int index = 0;
      while(index < items.Nu()) {
        var item = items.uk(index);
        if(NameMatcher.uZ(StringHelper.uS(name, 1), item.Name)) {
          var found = item;
          return found;
        }
        index++;
      }
      NamedValue none = null;
      return none;
    }
    /// <summary>
    /// Adds up the UTF-16 code units and returns the total as decimal text: "ab" gives 97 + 98 =
    /// "195". Reordering the same characters gives the same value, and null text throws.
    /// </summary>
    public static string ComputeHash(string text)  {
      long sum = 0L;
      for(var i=0; i<text.Length; i++) {
        var ch = text[i];
        sum = sum + (int)ch;
      }
      var result = Convert.ToString(sum);
      return result;
    }
    /// <summary>
    /// Names of 15 characters or fewer are kept as built; a longer one becomes "rsbexpr" followed
    /// by the character-sum hash of the full name.
    /// </summary>
    public static string BuildExpressionName(IdentityFunction expression)  {
      TextBuilder builder = new TextBuilder();
      AppendExpression(expression, builder);
      string name = builder.Nq();
      if(name.Length > 15) {
        name = "rsbexpr" + ComputeHash(name);
      }
      string result = name;
      return result;
    }
    /// <summary>
    /// The "_" separator is written only when builder.ux() &gt; 0. Then expression.u is written,
    /// and each child is handled in turn: a nested IdentityFunction recurses, and any other child
    /// adds "_" plus its sanitised u. A "*" child adds nothing. The using block disposes the
    /// enumerator even if a child throws.
    /// </summary>
    private static void AppendExpression(IdentityFunction expression, TextBuilder builder)  {
      if(builder.ux() > 0)  {
        builder.uk("_");
      }
      builder.uk(expression.u);
      using(ItemEnumerator<ColumnAssignment> items = expression.S().uZ()) {
        while(items.MoveNext()) {
          var item = items.Current;
          if(item is IdentityFunction) {
            AppendExpression((IdentityFunction)item, builder);
          }  else  {
            if(!"*".Equals(item.u)) {
              builder.uk("_" + SanitizeName(item.u));
            }
            
          }
          
        }
      }
    }
    /// <summary>
    /// Delegates to Utility.ToSafeName so that column names in generated expression names pass
    /// through one place.
    /// </summary>
    private static string SanitizeName(string name)  {
      var safe = Utility.ToSafeName(name);
      var result = safe;
      return result;
    }
    /// <summary>
    /// Reverse lookup over query.q: returns the first key whose mapped value StringHelper.ut
    /// accepts against value. With no match the input value itself is returned, so a caller cannot
    /// tell a miss from a key equal to the value.
    /// </summary>
    public static string FindKeyByName(QueryBase query, string value)  {
      ObjectEnumerator keys = query.q.uZ();
      while(keys.HasNext()) {
        var key = (string)keys.NextItem();
        var mapped = query.q.uk(key);
        if(StringHelper.ut(mapped, value)) {
          var found = key;
          return found;
        }
        
      }
      var result = value;
      return result;
    }
    /**
     *For a string presumed to be an integer, returns an int of that value
     *if it is in fact an int; 
     *Else throws rsbexception 
     *
     *Throws exception if not parseable
     *
     */
    public static int ParseInteger(string text)  {
      // int.Parse uses the current culture. Null, non-numeric and out-of-range text such as
      // "3000000000" all end up as the RSBException below, and the original exception is
      // discarded.
      try  {
        var result = int.Parse(text);
        return result;
      }  catch(Exception) {
        throw new RSBException("rsb:parseint", "Not a valid integer [" + text + "].");
      }
      
    }
    
  //Constructors
    public DataTypeHelper(){ }
    
  //Fields
    private static Dictionary<string, Type> typeNames;
  }

  /// <summary>
  /// One parsed entry. Name stays null when a segment held only separators or whitespace, and Value
  /// stays null when a key has nothing after "=".
  /// </summary>
  internal sealed class ConnectionStringPair {

    
  //Constructors
    public ConnectionStringPair(){ }
    
  //Fields
    public string Name;
    public string Value;
  }
  /// <summary>
  /// Stateful reader: position survives between NextPair calls, so each call resumes just after the
  /// ";" that ended the previous pair. The buffer is shared across calls.
  /// </summary>
  internal sealed class ConnectionStringParser {
  
  //Constructors
    public ConnectionStringParser(string connectionString){ 
      if(connectionString == null) {
        throw new Exception("Invalid connection string provided.");
      }
      text = connectionString;
      position = 0;
      buffer = new TextBuilder();
    }
    
  //Methods
    public ConnectionStringPair NextPair()  {
      // Returns null only once the whole text has been consumed; a call that finds only separators
      // still returns a pair with a null Name.
      if(position >= text.Length) {
        ConnectionStringPair none = null;
        return none;
      }
      var pair = new ConnectionStringPair();
      // buffer.uH(0) runs at the start of every pair and again after the key is taken, before the
      // value is gathered.
      buffer.uH(0);
      var state = 1;
      var length = text.Length;
      char ch = '\0';
      while(position < length) {
        ch = text[position];
        switch (state){ 
           // States: 1 skips ";" and whitespace before a key, 2 reads the key, 3 follows "=", 4
           // waits for the value, 5 reads an unquoted value, 6/7 read a double-quoted value, 8/9
           // read a single-quoted value, 10 follows a closing quote, and 11 follows a NUL
           // character.
           case 1:      { if(';' == ch || char.IsWhiteSpace(ch))    {            }
                          else if(ch == '\0') { state = 11; }
                          else if('=' != ch) {   state = 2;   buffer.uk(ch);       }   
                          else  {        state = 3;                        }     
                          break;
                        }
           // Whitespace inside or after the key is kept here and trimmed later by ReadKey.
           case 2:      { if('=' == ch)     {  state = 3;         }
                          else buffer.uk(ch);
                          break;
                        }
           // "==" puts a literal "=" in the key: "a==b=c" yields key "a=b" with value "c". For
           // "=x", the key is empty and the exception below reports index 1.
           case 3:      { if('=' == ch)     { state = 2;          buffer.uk('=');  }
                          else {
                          pair.Name = ReadKey(buffer);
                          if(pair.Name == null || pair.Name.Length == 0) {
                            throw new Exception("Invalid connection string syntax, index: " + position + ".");
                          }
                          if(!IsValidKey(pair.Name)) {
                            throw new Exception("Invalid connection string key name [" + pair.Name + "].");
                          }
                          // State 4 is then handled in the block after the switch for this same
                          // character, so in "a=b" the "b" both ends the key and starts the
                          // unquoted value.
                          buffer.uH(0);  state = 4;                         }
                           break;
                        }
           case 4:      { break; }
           case 5:      { break; }
           case 6:      { if('"' == ch)     { state = 7;     }
                          else if('\0' == ch)  { throw new Exception("Invalid connection string syntax, index: " + position + "."); }
                          else buffer.uk(ch);
                          break;
                        }
           // A doubled quote inside quotes stands for one quote. Any other character after a
           // closing quote ends the value and goes into state 10, which the block below checks for
           // this same character.
           case 7:      { if('"' == ch)     { state = 6;  buffer.uk(ch); }
                          else { pair.Value = ReadValue(buffer, false); state = 10; }
                            break;
                        }
           case 8:      { if('\'' == ch)    { state = 9;     }
                          else if(ch == '\0'){ throw new Exception("Invalid connection string syntax, index: " + position + "."); }
                          else buffer.uk(ch);
                          break;
                        }
           case 9:      { if('\'' == ch)    { state = 8;     buffer.uk(ch); }
                          else { pair.Value = ReadValue(buffer, false);  state = 10; }
                            break;
                        }
           case 10:     { break; }
           case 11:     { if(ch != '\0' && !char.IsWhiteSpace(ch)) { throw new Exception("Invalid connection string syntax, index: " + position + "."); } break; }
           default:     { throw new Exception("Invalid connection string syntax, index: " + position + "."); }
         } 
        // States 4, 5 and 10 do nothing inside the switch; their characters are handled here so
        // that each can stop at ";" with a break, which leaves position on that ";".
        if(state == 5) {
          if(';' == ch) {
            break;
          }
          buffer.uk(ch);
        }  else if(state == 4) {
          // The opening quote is not stored, and whitespace before the value is skipped.
          if('\'' == ch) { state = 8; }
            else if('"' == ch) { state = 6; }
            else if(';' == ch || ch == '\0')  {
              break;
            }
            else if(!char.IsWhiteSpace(ch)) { state = 5; buffer.uk(ch); }
        }  else if(state == 10) {
          // After a closing quote, only whitespace may come before ";" or NUL; anything else, as
          // in "a='x'y", throws.
          if(char.IsWhiteSpace(ch)) {
          }
          else if(';' == ch) {
            break;
          }
          else if(ch == '\0') { state = 11; }
          else {
            throw new Exception("Invalid connection string syntax, index: " + position + ".");
          }
          
        }
        position++;
      }
      // Finishes the pair when the text ends or ";" is reached. Input ending in state 2 (a key
      // with no "=") or inside an open quote (states 6 and 8) throws. States 3 and 4 leave Value
      // null.
      switch (state){ 
         case 1:      { break; }
         case 2:      { throw new Exception("Invalid connection string syntax, index: " + position + "."); }
         case 3:      { pair.Name = ReadKey(buffer);
                        if(pair.Name == null || pair.Name.Length <= 0) {
                          throw new Exception("Invalid connection string syntax, index: " + position + ".");
                        }
                        break;
                      }
         case 4:      { break; }
         // Unquoted values are trimmed at both ends, and one ending in a quote character, such as
         // "a=b'", is rejected. Worked example: "Key = 'it''s' ; x=1" first yields key "key" and
         // value "it's".
         case 5:      { pair.Value = ReadValue(buffer, true);  var last = pair.Value.Length > 0 ? pair.Value[pair.Value.Length-1] : '\0';
                        if( '\'' == last || '"' == last) {
                            throw new Exception("Invalid connection string syntax, index: " + position + ".");
                        }
                        break;
                      }
         case 6:      { throw new Exception("Invalid connection string syntax, index: " + position + "."); }
         case 7:      { pair.Value = ReadValue(buffer, false);  break; }
         case 8:      { throw new Exception("Invalid connection string syntax, index: " + position + "."); }
         case 9:      { pair.Value = ReadValue(buffer, false);  break; }
         case 10:     { pair.Value = ReadValue(buffer, false);  break; }
         case 11:     { break; }
         default:     { throw new Exception("Invalid connection string syntax, index: " + position + "."); }
       } 
      // Steps over the ";" that stopped the loop so the next call starts on the following pair.
      if(';' == ch && position < text.Length) position++;
      var result = pair;
      return result;
    }
    /// <summary>
    /// Only trailing whitespace is cut, because state 1 never stores leading whitespace.
    /// Lowercasing here is why keys compare case-insensitively in ParseConnectionString.
    /// </summary>
    private static string ReadKey(TextBuilder builder)  {
      int end = builder.ux();
      while(0 < end && char.IsWhiteSpace(builder.uW(end - 1))) {
        end--;
      }
      var key = StringHelper.H(builder, 0, end).ToLower();
      return key;
    }
    /// <summary>
    /// trim is true only for unquoted values, so spaces inside quotes are kept exactly.
    /// </summary>
    private static string ReadValue(TextBuilder builder, bool trim)  {
      int end = builder.ux();
      var start = 0;
      if(trim) {
        while(start < end && char.IsWhiteSpace(builder.uW(start))) {
          start++;
        }
        while(0 < end && char.IsWhiteSpace(builder.uW(end - 1))) {
          end--;
        }
      }
      var value = StringHelper.H(builder, start, end);
      return value;
    }
    /// <summary>
    /// A key must be non-empty, must not start with ";" or whitespace, and must contain no NUL
    /// character.
    /// </summary>
    private static bool IsValidKey(string key)  {
      bool valid = key != null && 0 < key.Length && ';' != key[0] && !char.IsWhiteSpace(key[0]) && (-1 == key.IndexOf('\0'));
      return valid;
    }
    
  //Fields
    private string text;
    /// <summary>
    /// Index of the next character to read; it only grows and is shared across NextPair calls.
    /// </summary>
    private int position;
    private TextBuilder buffer;
  }
}
