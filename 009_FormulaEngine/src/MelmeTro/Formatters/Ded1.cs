using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using FormulaEngine;

namespace MelmeTro.Formatters
{
/// <summary> readablesize -- RSBFormatter </summary>
/// <description>
/// <para> Returns a readable, formatted size.
/// </para>
/// <para>[class:readablesize sizeInBytes="1048576"/] --> 1 MB
/// </para>
/// </description>
public class readablesize : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string s;
  s =
    "<rsb:info " +
    "title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "()]' " +
    "desc='Returns a readable, formatted size.'>" +
    "  <input name='bytes' desc='Size in Bytes'/>" +
    "  <output desc='formatted size.'/>" +
    "</rsb:info>";
  return s;
}
public override string Format(string value, string[] param) {
  string retval;
  retval = "";
  double dValue;
  try {
    // Double.Parse uses the current culture, so the decimal separator depends on the host.
    dValue = Double.Parse( value );
    // Thresholds use powers of 1024. For example, 1048576 is 1 MB and 1536 is 1536/1024 = 1.5,
    // shown as "1.5 KB".
    if (dValue >= 1024*1024*1024) {
      // "##.##" keeps at most two decimals and drops trailing zeros, so 1.50 prints as "1.5".
      retval = String.Format(@"{0:##.##}", dValue / (1024*1024*1024)) + " GB";
    }
    else if (dValue >= 1024*1024 ) {
      retval = String.Format(@"{0:##.##}", dValue / (1024*1024)) + " MB";
    }
    else if ( dValue >= 1024) {
      retval = String.Format(@"{0:##.##}", dValue / (1024)) + " KB";
    } else {
      retval = String.Format(@"{0:##}", dValue) + " Bytes";      
    }
  } catch ( Exception exc )
  {
    // Any parse or format failure is reported under the name "GetFileSize", and only the message
    // of the original exception is kept.
    throw new RSBException( "GetFileSize" , exc.Message );
  }
  return retval;
}


}

/// <summary> regex -- RSBFormatter </summary>
/// <description>
/// <para> Returns whether attribute value matches the specified regex parameter or get the nth match.
/// </para>
///<para> This formatter is depricated and is maintained to be backwards compatible, </para> 
///<para> use [class:regexmatch] instead.
///</para>
/// <para>[class:regex pattern='127\..*' iftrue='yes' iffalse='no' attr='server.IP'/] --> match whether server.IP matches the regex '127(any characters)' and
/// returns 'yes' or 'no' appropriately.
/// </para>
///<para>[class:regex pattern='([0-9]+)/(.+)/([0-9]+)/([0-9]+)/' group='3'] --> get group 3 from the match </para>
///</description>
public class regex : MelmeTro.Formatters.match { }

/// <summary> regexreplace -- RSBFormatter </summary>
/// <description>
/// <para> Replaces all occurences of search found in rss:attr with replacewith. 
/// </para>
/// <para>[class:regexreplace search="(\w+), (\w+)" replacewith="$2 $1"/] --> "Smith, John" becomes "John Smith"
/// </para>
/// </description>
public class regexreplace : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string retstr;
  retstr =
    "<rsb:info " +
    "title='[rss:attr | regexreplace(search, replacewith[, startat])]' " +
    "desc='Replaces all occurences of search found in rss:attr with replacewith.'>" + 
    Core.FSTRINGNS +
    "<input name='search'        desc='The regular expression to search with.'   " +
        "required=true />" +
    "<input name='replacewith'   desc='The text to replace the match with.'      " +
        "required=true />" +
    "<input name='startat'       desc='The character index at which to start replacement.' "+
        "default='0' />" +
    "<output                     desc='The regex replaced string.'/>" +
    "</rsb:info>";
  return retstr;
}
public override string Format(string aval, string[] param) {
  string retval;
  // check for input parameters   
  if (param.Length < 2)
    throw new RSBException(GeneralHelper.GetTypeName(this) , "You must provide both the search string and the replacement text to regexreplace.");

   // A null or empty value is passed back as it is, before any parameter is read.
   if (GeneralHelper.IsNullOrEmpty(aval)) {
    retval = aval;
  } 
  else 
  {
    // retrieve our optional start at parameter 
    int start;
    start = 0;
    if (param.Length > 2)
      start = GeneralHelper.ParseIntOr(param[2],0);
    
  // An empty search pattern makes the whole result the replacewith text.
  if (param[0] == "") {
    retval = param[1];
  }else {
    // split the string between those parts we want to do a regex on, and those which we don't
	  string pad;
    // Characters before start are kept as they are, so a pattern can never match inside them.
    pad = TextHelper.Slice(aval,0,start);
	  string target;
    target = TextHelper.Tail(aval,start);

	  Regex tmpRE;
    // With Multiline, ^ and $ also match at line breaks. Here ^ also matches at the split point,
    // because target starts there.
    tmpRE = new Regex(param[0], RegexOptions.Multiline);
	
	// replace the matches with the replacewith string
    target = tmpRE.Replace(target,param[1]);
    retval = pad + target;
  }
   
  }
  return retval;
}


}

/// <summary> regexmatch -- RSBFormatter </summary>
/// <description>
/// <para> Returns whether attribute value matches the specified regex parameter or get the nth match.
/// </para>
/// <para>[class:regexmatch pattern='127\..*' iftrue='yes' iffalse='no' attr='server.IP'/] --> match whether server.IP matches the regex '127(any characters)' and
/// returns 'yes' or 'no' appropriately.
/// </para>
///<para>[class:regexmatch pattern='([0-9]+)/(.+)/([0-9]+)/([0-9]+)/' group='3'] --> get group 3 from the match </para>
///</description>
public class regexmatch : MelmeTro.Formatters.match { }


/// <summary> remove -- RSBFormatter </summary>
/// <description>
/// <para>Deletes rss:attr value beginning at the index specified by the first parameter.
/// </para>
/// <para>[class:remove index="1"] --> "server" becomes "sever"
/// </para>
/// </description>
public class remove : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string s;
  s =
    "<rsb:info " +
    "title='[rss:attr | remove(index[, count])]' " +
    "desc='Deletes the characters from the attribute value beginning at the index specified by the first parameter.'>" + Core.FSTRINGNS +
    "<input name='index' desc='The position to begin deleting the characters .' required='true' />" +
    "<input name='count' desc='The number of characters to delete. If not provided it will delete all characters starting from specified index.'  />" +
    "<output desc='The string that represents the attribute value after the specified number of characters has been deleted.'/>" +
    "</rsb:info>";
  return s;
}
public override string Format(string aval, string[] param) {
  string retval;

  // check for input parameters   
  if (param.Length < 1)
    throw new RSBException(GeneralHelper.GetTypeName(this) , "Not enough arguments.");
    
  // determine route to take
  if (GeneralHelper.IsNullOrEmpty(aval)) {
    retval = Core.EMPTY;
  } else {
    // get location
    int location;
    // Negative or unparsable indexes become 0, so deletion then starts at the first character.
    location = Math.Max(GeneralHelper.ParseIntOr(param[0],0) , 0);
    // An index at or past the end deletes nothing and returns the value unchanged.
    if (location >= aval.Length) {
      retval = aval;
    }
    else {
      // determine how many characters to delete
      int charsToDelete;
      // Without a count the whole length is used, and the Min below cuts it to the characters that
      // remain. For example, "server" with index 2 gives "se".
      charsToDelete = (param.Length > 1 ? GeneralHelper.ParseIntOr(param[1],aval.Length)
        : aval.Length);
    
      // is there anything to do?
      if (charsToDelete <= 0) {
        retval = aval;
      } else {
        // return the trimmed string
        retval = aval.Remove(location,
          Math.Min(charsToDelete , aval.Length-location));
      }
    }
  
  }
  return retval;
}


}

/// <summary> replace -- RSBFormatter </summary>
/// <description>
/// <para>Replaces all occurrences of the first parameter in the attribute value.
/// </para>
/// <para>[class:replace oldvalue=" " newvalue="_"] --> "long name" becomes "long_name"
/// </para>
/// </description>
public class replace : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string s;
  s =
    "<rsb:info " +
    "title='[rss:attr | replace(oldvalue, newvalue[, ishex])]' " +
    "desc='Replaces all occurrences of the first parameter in the string represented by the attribute value with the value of the second parameter.'>" + 
    Core.FSTRINGNS +
    "<input name='oldvalue' desc='The string to be replaced.' required='true' />" +
    "<input name='newvalue' desc='The string to replace all occurences of the first parameter.' required='true' />" +
    "<input name='ishex' desc=\"\"Set to 'true' if the first parameter is a hex representation of a character to replace.\"\" default='false' />" +
    "<output desc='The attribute value with all occurences of the first parameter replaced with the value of the second parameter.'/>" +
    "</rsb:info>";
  return s;
}
public override string Format(string aval, string[] param) {
  string retval;
  
  // check for input parameters   
  if (param.Length < 2)
    throw new RSBException(GeneralHelper.GetTypeName(this) , "Not enough arguments.");
  
  // there's nothing to replace
  if (GeneralHelper.IsNullOrEmpty(aval))
    retval = aval;
  else {
    // are we being asked to replace a hex value ?
    if (param.Length > 2 && "true".Equals(param[2].ToLower()))
      param[0] = char_hexToChar(param[0]);
     
    // return the substring if requested
    if (param[0] == "") {
      // An empty oldvalue makes the whole result the newvalue, not an unchanged value.
      retval = param[1];
    }
    else {
      aval = GeneralHelper.ReplaceIfNotEmpty(aval,param[0],param[1]);
      retval = aval;
    }
  }
  return retval;
}

private string char_hexToChar(string hexStr) 
{
  // Base 16 parsing throws on non-hex text. For example, "20" gives 32, a space. A value above
  // FFFF, or one that parses as negative such as "FFFFFFFF", makes Convert.ToChar throw.
  Int32 val = Convert.ToInt32(hexStr, 16);
  string retVal = Convert.ToChar(val).ToString();
  return retVal;
}
}

/// <summary> rfind -- RSBFormatter </summary>
/// <description>
/// <para>Returns the highest index at which the substring is found in the rss:attr.
/// </para>
/// <para>[class:rfind substring=".xml"] --> 7th character index
/// </para>
/// </description>
public class rfind : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string s;
  s =
    "<rsb:info " +
    "title='[rss:attr | rfind(substring[, startindex]) ]' " +
    "desc='Returns the highest index at which the substring is found in the attribute value.'>" + 
    Core.FSTRINGNS +
    "<input name='substring' desc='The string to search for in the original value.' required='true' />" +
    "<input name='startindex' desc='The index at which to start the search.' />" +
    "<output desc='The index at which the substring is found.  If the substring is not found, -1 is returned.'/>" +
    "</rsb:info>";
  return s;
}
public override string Format(string aval, string[] param) {
  // Check for input parameters   
  if (param.Length < 1)
      throw new RSBException(GeneralHelper.GetTypeName(this) , "Formatter accepts single valued parameter.");

  // determine the start index        
  int startIndex;
  // A missing or unparsable start index falls back to the last character, so the whole value is
  // searched.
  startIndex = param.Length > 1 ? GeneralHelper.ParseIntOr(param[1],aval.Length-1) : aval.Length-1;
  startIndex = Math.Min(startIndex , aval.Length-1);
  // For an empty value Length-1 is -1, so this clamp keeps the start index at 0, which LastIndexOf
  // accepts on an empty string.
  startIndex = Math.Max(startIndex , 0);
  
  string retVal;
  // LastIndexOf searches backward from startIndex, so a match must begin at or before it. For
  // "feed.xml" and ".xml" with no start index the result is "4", and "-1" when nothing matches.
  retVal = GeneralHelper.IntToString(aval.LastIndexOf(param[0] , startIndex));
  return retVal;          
}


}



















/// <summary> rootpath -- RSBFormatter </summary>
/// <description>
/// <para>Same as [class:getrootpath].
/// </para>
/// <para>[class:rootpath] 
/// </para>
/// </description>
public class rootpath : getrootpath { }


/// <summary>split -- RSBFormatter</summary>
/// <description>
///<para>Splits value into tokens using the specified delimiters, may return multiple items.
///    Supports regular expression splitting if the separator is enclosed in 
///    // (two slashes) i.e. param="/aa|bb/"
///    </para>
///</description>                  
public class split : lsplit { }



}
