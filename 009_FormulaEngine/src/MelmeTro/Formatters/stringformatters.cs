using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using FormulaEngine;

namespace MelmeTro.Formatters
{
/// <summary> rjust -- RSBFormatter </summary>
/// <description>
/// <para>Returns the rss:attr right justified in a string specified by the second parameter. 
/// </para>
/// <para>Padding is done using the fillchar specified by the first parameter.
/// </para>
/// <para>[class:rjust width="10" character="*"] --> "value" becomes "*****value"
/// </para>
/// </description>
public class rjust : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string s;
  s =
    "<rsb:info " +
    "title='[rss:attr | rjust(width[, character])]' " +
    "desc='Returns the attribute value right justified in a string of length specified by the second parameter. Padding is done using the fillchar specified by the first parameter.'>" + 
    Core.FSTRINGNS +
    "<input name='width'     desc='The total width of the output string.' required='true'/>" +
    "<input name='character' desc='The character used for padding, if not specified this defaults to a space.' default=' ' />" +
    "<output desc='The string right justified with the required padding.  The original string is returned if the requested width is less than length of the attribute.'/>" +
    "</rsb:info>";
  return s;
}
public override string Format(string aval, string[] param) {
  // Check for input parameters 
  if (param.Length < 1)
     throw new RSBException(GeneralHelper.GetTypeName(this) , "Formatter accepts single valued parameter.");

  // determine the padding character
  char padChar = ' ';
  if (param.Length > 1) 
    padChar = param[1][0];
   
  // determine the width      
  int width;
  width = GeneralHelper.ParseIntOr(param[0],0);
  
  // do the padding
  string retVal;
  if (aval.Length < width) 
  {
    int padCount = width - aval.Length; 
    string pad = Core.EMPTY;
    for (int i = 0 ; i < padCount ; i++)
      pad = pad + padChar;
    retVal = pad + aval;
  }
  else   // don't pad it 
    retVal = aval;
  return retVal;          
}


}
/// <summary> sha1hash -- RSBFormatter </summary>
/// <description>
/// <para> Computes the base64 encoded SHA1 hash of the value.
/// </para>
///</description>
public class sha1hash : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string retstr = "<rsb:info " +
    "title='[rss:attr | sha1hash()]' " +
    "desc='Computes SHA1 of the attribute value.'>" +
    Core.FMISCNS +
    "<output desc='The base64 encoded SHA1 hash.'/>" +
    "</rsb:info>";
  return retstr;
}
public override string Format(string aval, string[] param) {
  // get the value into a string
  string toHash = aval;
  // create an instance of the SHA1 algorithm
  HashAlgorithm sha = new SHA1CryptoServiceProvider();
  // hash the UTF-8 bytes of the value
  byte[] hashBytes = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(toHash));
  string result = Convert.ToBase64String(hashBytes);
  return result;
}


}
/// <summary> striphtml -- RSBFormatter </summary>
/// <description>
/// <para> Returns the value with any HTML markeup removed.
/// </para>
/// </description>
public class striphtml : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string retstr;
  retstr = 
    "<rsb:info " +
    "title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "()]' " +
    "desc='Returns the string with any HTML markup removed.'>" +
    Core.FSTRINGNS +
    "<output desc='Returns the original string with any HTML markup removed.'/>" +
    "</rsb:info>";
  return retstr;
}
public override string Format(string aval, string[] param) {
  string retval;

  // remove HTML if the string is not empty
  retval = aval;
  if (aval.Length > 0) 
  {
    // remove leading and trailing white-space
    aval = aval.Trim();
    retval = aval;
    
    // search for opening and closing '<' and '>' tags
    int startHtml;
    int endHtml;
    startHtml = aval.IndexOf('<');
    endHtml = aval.IndexOf('>');
    
    // while there is still html text
    while (startHtml >= 0 && endHtml > 0 && endHtml > startHtml) 
    {
      // extract the valuable characters
      retval = 
        TextHelper.Slice(retval,0,startHtml) + 
        TextHelper.Tail(retval , endHtml+1);
        
      // continue searching for tags
      startHtml = retval.IndexOf('<');
      endHtml = retval.IndexOf('>');
    }
  }
  // do the deed
  return retval;
}


}
/// <summary> sqlescape -- RSBFormatter </summary>
/// <description>
/// <para> scrubs the string to make it acceptable for a SQL insert statement
/// </para>
/// <para>[class:sqlescape from="server.name"] --> surrounds value by single quotes and replaces any starnding single quotes,
/// tabs and line breaks by character expressions
/// </para>
/// </description>
public class sqlescape : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string retstr;
  retstr =
    "<rsb:info " +
    "title='[rss:attr | sqlescape()]' " +
    "desc='Returns the string represented by the attribute value converted to a sql-escaped, single line string.'>" + 
    Core.FSTRINGNS +
    "<input name='dbtype' desc='The database type to encode.' default='SQL' values='SQL,SQLite' />" +
    "<output desc='A sql-escaped version of the attribute value.'/>" +
    "</rsb:info>";
  return retstr;
}

private int selectedConversion = 0;

public override string Format(string aval, string[] param) 
{
  if (param != null && param.Length > 0) {
    if (param[0].ToLower().Equals("sqlite"))
    {
      selectedConversion = 1;
    }
  }
  
  if (aval.Length == 0)
    return "''";

  string op = "";
  switch (selectedConversion) 
  {
    case 0: op = "+";    break;    
    case 1: op = "||";   break;    
  }
  
  string res = "";
  bool inText = false;
  for (int i = 0 ; i < aval.Length ; i++) 
  {
    char c = aval[i];
    switch (c) 
    {
      case '\r' :
      case '\n' :
      case '\t' :
      case '\'' :
        if (inText) 
        {
          res += "' ";   
          inText = false;   
        }              
        if (res.Length > 0) 
        {
          res += op + " " ;
        }
        res += HexChar(c) + " ";
        break;
      default:
        if (!inText)  
        {
          if (res.Length > 0) 
          {
            res += op + " " ;
          }
          res += "'";   
          inText = true;   
        }        
        res += c;
        break;
    }
  }
  if (inText)
    res += "'";
  return res;
}

private static char[] csd = 
  new char[] {'0','1','2','3','4','5','6','7','8','9',
              'A','B','C','D','E','F'};

private string HexChar(char c) 
{
  switch (selectedConversion) 
  {
    case 0: // Sql Server
      return "CHAR("+(int)c+")";
    case 1: // SQLite
      byte b = (byte)c;
      return "x'"+csd[(b & 0xf0)>>4]+ csd[b & 0x0f]+"'";
  }
  return "";
}
}
/// <summary> sqrt -- RSBFormatter </summary>
/// <description>
/// <para>Returns the square root of the numeric rss:attr.
/// </para>
/// <para>[class:sqrt] --> 8 is the result of the sqrt of 64
/// </para>
/// </description>
public class SquareRootFormatter : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string s;
  s =
    "<rsb:info " +
    "title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "()]' " +
    "desc='Returns the square root of the numeric attribute value.'>" +
    Core.FMATHNS +
    "<output desc='The square root of the attribute value.'/>" +
    "</rsb:info>";
  return s;
}
public override string Format(string aval, string[] param) {
  string retVal;

    retVal = GeneralHelper.DoubleToString(Math.Sqrt(GeneralHelper.ParseDoubleOr(aval , 0.0)));
    return retVal;          
}


}
/// <summary> [rss:attr | sqrt()], the name the engine looks the formatter up by. </summary>
public class sqrt : SquareRootFormatter { }
/// <summary> startswith -- RSBFormatter </summary>
/// <description>
/// <para> Determines whether rss:attr starts with the specified string.
/// </para>
/// <para>[class:startswith substring="/tmp"] --> true if rss:attr starts with "/tmp" else false
/// </para>
/// </description>
public class startswith : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string retstr;
  retstr =
    "<rsb:info " +
    "title='[rss:attr | startswith(substring[, iftrue][, iffalse])]' " +
    "desc='Determines whether the attribute values starts with the specified parameter .'>" +
    Core.FSTRINGNS +
    "<input name='substring' desc='The string expected at the begining.' required='true' />" +
    "<input name='iftrue' desc='The value returned the attribute value starts with the parameter value.' default= 'true' />" +
    "<input name='iffalse' desc='The value returned the attribute value does not starts with the parameter value.' default= 'false' />" +
    "<output desc='The string true/false or iftrue/iffalse as described.'/>" +
    "</rsb:info>";
  return retstr;
}
public override string Format(string aval, string[] param) {

  // Check for input parameters 
  if (param.Length < 1)
    throw new RSBException(GeneralHelper.GetTypeName(this) , "Formatter accepts single valued parameter.");

  string trueval;
  string falseval;
  string retVal;
  
  trueval = (param != null && param.Length > 1) ? param[1] : Core.TRUE;
  falseval = (param != null && param.Length > 2 ) ? param[2] : Core.FALSE;
  retVal = (aval.StartsWith(param[0]) ? trueval : falseval);
  return retVal;          
}


}
/// <summary> substring -- RSBFormatter </summary>
/// <description>
/// <para>Returns a substring of the rss:attr starting at the index specified by the first parameter. 
/// </para>
/// <para>It a second parameter is specified, the returned substring will not be longer than the value provided.
/// </para>
/// <para>[class:substring index="7" length="15"] --> value in brackets after the 7th character
/// </para>
/// </description>
public class substring : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string s;
  s =
    "<rsb:info " +
    "title='[rss:attr | substring(index[, length])]' " +
    "desc='Returns a substring of the attribute value starting at the index specified by the parameter.'>" +
    Core.FSTRINGNS +
    "<input name='index' desc='The index at which the substring starts.' required='true' />" +
    "<input name='length' desc='The length of characters from start index. The entire string to the end is returned if length is not specified.'/>" +
    "<output desc='The substring.'/>" +
    "</rsb:info>";
  return s;
}
public override string Format(string aval, string[] param) {

  // Check for input parameters 
  if (param.Length < 1)
     throw new RSBException(GeneralHelper.GetTypeName(this) , "Formatter accepts single valued parameter.");

  // start character
  int startChar;
  startChar = GeneralHelper.ParseIntOr(param[0],0);
 
  // length of the substring 
  int len;
  len = param.Length > 1 ? GeneralHelper.ParseIntOr(param[1],-1) : -1;
 
  // convert rss:attr to the substring
  if (startChar >= 0 && aval.Length > startChar) {

    // if no length specified return the rest of the string
    if (len < 0) {  
      aval = TextHelper.Tail(aval, startChar);
    }
    else 
    {  
      // length specified the characters to the end of string
      len = Math.Min(aval.Length, startChar+len);
      aval = TextHelper.Slice(aval, startChar, len);
    }
  }
  
  string retVal;
  retVal = aval;
  return retVal;
}


}
/// <summary> toalpha -- RSBFormatter </summary>
/// <description>
/// <para>Produces a string of only alpha characters
/// </para>
/// <para>[class:toalpha] 
/// </para>
/// </description>
public class toalpha : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string retstr;
  retstr =
    "<rsb:info " +
    "title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "()]' " +
    "desc='Returns only the alpha characters in a string.'>" +
    Core.FSTRINGNS +
    "<output desc='An alpha character string.'/>" +
    "</rsb:info>";
  return retstr;
}

public override string Format(string aval, string[] param) 
{
  string retval;
  retval = "";
	
  char[] workAr = aval.ToCharArray();
	for (int i = 0 ; i < workAr.Length ; i++) 
	{
    char c = workAr[i];
    if (c < 'a' || c> 'z') 
    {
      if (c < 'A' || c> 'Z')
      {
        continue;
      }
    }
    retval = retval + c;
  }
  return retval;
}


}
/// <summary> toalphanum -- RSBFormatter </summary>
/// <description>
/// <para>Produces a string of only alphanumeric characters
/// </para>
/// <para>[class:toalphanum] 
/// </para>
/// </description>
public class toalphanum : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string retstr;
  retstr =
    "<rsb:info " +
    "title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "()]' " +
    "desc='Returns only the alpha-numeric characters in a string.'>" +
    Core.FSTRINGNS +
    "<output desc='An alpha-numeric string.'/>" +
    "</rsb:info>";
  return retstr;
}

public override string Format(string aval, string[] param) {
  string retval;
  retval = "";
	
  char[] workAr = aval.ToCharArray();
	for (int i = 0 ; i < workAr.Length ; i++) 
	{
    char c = workAr[i];
    if (! (
          (c >= 'a' && c <= 'z') ||
          (c >= 'A' && c <= 'Z') ||
          (c >= '0' && c <= '9')
         )
       )
    {
      continue;
    }

    retval = retval + c;
  }
  return retval;
}


}
/// <summary> toanchor -- RSBFormatter </summary>
/// <description>
/// <para> Renders the text represented by the attribute value as a named anchor
/// </para>
/// </description>
public class toanchor : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string s;
  s =
    "<rsb:info " +
    "title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "(url)]' " +
    "desc='Creates a named anchor.'>" +
    Core.FHTMLNS +
    "<input name='url' desc='The location of the resort.' required='true' />" +
    " " +
    "<output desc='The named anchor.' />" +
    "</rsb:info>";
  return s;
}
public override string Format(string aval, string[] param) {
  
  string retval;
  
  // Check for input parameters 
  if (param.Length < 1)
     throw new RSBException(GeneralHelper.GetTypeName(this) , "Formatter accepts single valued parameter.");

  retval = "<a name=\"" + param[0] + "\">" + aval + "</a>";
  return retval;
}


}
/// <summary> tobold -- RSBFormatter </summary>
/// <description>
/// <para>Renders the string represented by the attribute value in a bold typeface.
/// </para>
/// <para>[class:tobold] 
/// </para>
/// </description>
public class tobold : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string s;
  s =
    "<rsb:info " +
    "title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "()]' " +
    "desc='Renderes the text represented by the attribute value in a bold typeface.'>" +
    Core.FHTMLNS +
    "<output desc='The text rendered in bold typeface.' />" +
    "</rsb:info>";
  return s;
}
public override string Format(string aval, string[] param) {
  string retval;
  
  retval = "<b>" + aval + "</b>";
  return retval;
}


}
/// <summary> todate -- RSBFormatter </summary>
/// <description>
/// <para> Formats a date string as specified by the parameter.
/// </para>
/// <para> Valid formats
/// <list type="bullet">
/// <item>d, D</item>
/// <item>f, F</item>
/// <item>g, G</item>
/// <item>r, R</item>
/// <item>s, t, T</item>
/// <item>file - (for windows file ticks)</item>
/// <item>'"MM/dd/yy hh:mm"', 'yyyy/mm/dd', etc.</item>
/// </list>
/// </para>
/// <para>[class:todate outformat="yyyy/MM/dd"]  --> 1999/03/31
/// </para> 
/// <para>[class:todate outformat="g" iformat="file"]  --> converts 126547923782 which from 
/// file ticks to a date and then applies the general short format to result. 
/// </para>
/// <para>[class:todate iformat="yyyy/MM/dd"] 
/// </para>
/// </description>
  public class todate : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  
  string s;
  s =
    "<rsb:info " +
    "title='[rss:attr | todate([outputformat][,inputformat])]' " +
    "desc='Returns the date specified by attribute value formatted as specified by the parameter if one was provided.'>" +
    Core.FDATENS +
    "<input name='outputformat' desc='The output format specifier. Valid specifiers include " +
    "d(short date pattern), " +
    "D(long date pattern), " +
    "f(long date/short time pattern), " +
    "F(long date/time pattern), " +
    "g(general short date/time pattern), " +
    "G(general short date/long time pattern), " +
    "r or R(RFC1123 pattern), " +
    "s(sortable date/time pattern), " +
    "t(short time pattern), " +
    "T(long time pattern), " +
    "file(windows file time), " +
    "'MM/dd/yy', etc.' default=' ' />" +
    "<input name='inputformat' desc='The input format specifier. Default is auto detected.'>" +
    "<output desc='The current system date fromatted as specified.'/>" +
    "</rsb:info>";
  
  return s;
}
public override string Format(string aval, string[] param) {
  string retval;
  try {
    string oformat;
    string iformat;
    oformat = null;
    iformat = null;

    // get the output format
    if ((param != null)) {
      if (param.Length > 0) 
        oformat = param[0];
      if (param.Length > 1) 
        iformat = param[1];    
      if (GeneralHelper.IsNullOrEmpty(oformat))
        oformat = iformat;
    }  
    
    // try to create date and format and ret
    FlexibleDateTime g;
    g = GeneralHelper.ParseOrDefaultWithFormat(aval , FlexibleDateTime.Now() , iformat);
    retval = g.Format(oformat);
  }
  catch (Exception e) 
  {
    throw new RSBException( GeneralHelper.GetTypeName(this) , GeneralHelper.GetExceptionMessage(e));
  }
  
  return retval;
}


}
/// <summary> tofilename -- RSBFormatter </summary>
/// <description>
/// <para>Returns a valid filename, invalid chars are replaced with _
/// </para>
/// <para>[class:tofilename]
/// </para>
/// </description>
public class tofilename : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string s;
  s =
    "<rsb:info " +
    "title='[rss:attr | tofilename()]' " +
    "desc='Converts the attribute value to a valid filename, replaces invalid characters with _.'>" +
    Core.FPATHNS +
    "<output desc='A valid file name.'/>" +
    "</rsb:info>";
  return s;
}

public override string Format(string aval, string[] param) {

  // define bad filename chars, and get our string ready
  string retstr = aval;
  char[] badFilenameChars = { '\"', ':', '/', '*', '<', '>', '?', '\\', '|' };

  // first check for NULL... we cannot call retstr.Replace(".","") 
  // when the retstr is NULL...

  if (retstr == null) 
  {
    return null;
  }
  else 
  {
    // check for filenames like ..., .......
    if (retstr.Replace(".","") == "") 
    {
      string newStr = "";
      // replace it with a number of underscores based
      // on the legnth of the file name
      for (int i = 0 ; i < retstr.Length ; ++i)  
      {
        newStr = newStr + '_';
      }
      return newStr;
    }

    // cutting file's size to feet under 255 chars
    if (retstr.Length > 255) 
    {
      retstr = TextHelper.Slice(retstr, 0, 255);
    }

    string res = "";
    for(int index = 0; index < retstr.Length; index++)
    {
      int i;
      for (i = 0; i < badFilenameChars.Length; i++)
      {
        if (retstr[index] == badFilenameChars[i]) 
        {
          break;
        }
      }
      if (i != badFilenameChars.Length) 
      {
        // replace invalid characters with underscores
        res = res + "_";
      } 
      else 
      {
        // add the character to the string
        res = res + retstr[index];
      }
    }
    return res.ToLower();
  }
}


}
/// <summary> tofiletime -- RSBFormatter </summary>
/// <description>
/// <para>Returns the value specified by attribute converted to a windows file time
/// </para>
/// <para>[class:tofiletime iformat="yyyy/MM/dd"] 
/// </para>
/// </description>
  public partial class tofiletime : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
   string s;
  s =
    "<rsb:info " +
    "title='[rss:attr | tofiletime([inputformat])]' " +
    "desc='Converts a valid DateTime to a valid FileTime value.'>" +
    Core.FDATENS +
    "<input name='inputformat' desc='The input format specifier. Default is auto detected.'>" +
    "<output desc='The DateTime string converted to a valid FileTime string.'/>" +
    "</rsb:info>";
  return s;
}
public override string Format(string aval, string[] param) {
  string retval;
  
  try {
     string iformat;
    iformat = null;
  
   if ((param != null) && (param.Length > 0))
      iformat = param[0];
    
    // try to create date and format and ret
    FlexibleDateTime g;
    g = GeneralHelper.ParseOrDefaultWithFormat(aval, FlexibleDateTime.Now(), iformat);
    retval = g.Format("file");
  } catch (Exception e) {
    throw new RSBException( GeneralHelper.GetTypeName(this) , GeneralHelper.GetExceptionMessage(e));
  }

  return retval;
}


}
/// <summary> toitalic -- RSBFormatter </summary>
/// <description>
/// <para>Renders the string represented by the attribute value in a italic typeface.
/// </para>
/// <para>[class:toitalic] 
/// </para>
/// </description>
public class toitalic : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string s;
  s =
    "<rsb:info " +
    "title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "()]' " +
    "desc='Renderes the text represented by the attribute value in a italic typeface.'>" +
    Core.FHTMLNS +
    "<output desc='The text rendered in italic typeface.' />" +
    "</rsb:info>";
  return s;
}
public override string Format(string aval, string[] param) {
  string retval;
  retval = "<i>" + aval + "</i>";
  return retval;
}


}
/// <summary> tolink -- RSBFormatter </summary>
/// <description>
/// <para>Renders the string represented by the attribute value as a text hypertext link.
/// </para>
/// <para>[class:tolink url="www.google.com"] 
/// </para>
/// </description>
public class tolink : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string s;
  s =
    "<rsb:info " +
    "title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "(url)]' " +
    "desc='Creates a link to the resource specified by the parameter.'>" +
    Core.FHTMLNS +
    "<input name='url' desc='The location of the resource.' required='true' /> " +
    "<output desc='The text represented by the attribute value displayed as hyperlink.' />" +
    "</rsb:info>";
  return s;
}
public override string Format(string aval, string[] param) {
  string retval;
  
  // Check for input parameters 
  if (param.Length < 1)
     throw new RSBException(GeneralHelper.GetTypeName(this) , "Formatter accepts single valued parameter.");

  retval = "<a href=\"" + param[0] + "\">" + aval + "</a>";
  return retval;
}


}
/// <summary> tolower -- RSBFormatter </summary>
/// <description>
/// <para>Converts the string represented by the attribute value to all lowercase characters.
/// </para>
/// <para>[class:tolower] 
/// </para>
/// </description>
public class tolower : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string s;
  s =
    "<rsb:info " +
    "title='[rss:attr | tolower()]' " +
    "desc='Returns the string represented by the attribute value with all characters converted to lowercase.'>" +
    Core.FSTRINGNS +
    "<output desc='A lowercase version of the attribute value.'/>" +
    "</rsb:info>";
  return s;
}
public override string Format(string aval, string[] param) {
  return aval.ToLower();
}


}
/// <summary> tomailto -- RSBFormatter </summary>
/// <description>
/// <para>Renders the string represented by the attribute value as a mailto text hypertext link.
/// </para>
/// <para>[class:tomailto email="someone@mail.example"]  
/// </para>
/// </description>
public class tomailto : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string s;
  s =
    "<rsb:info " +
    "title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "(email[, subject])]' " +
    "desc='Creates a mailto link to the email address specified by the parameter.'>" +
    Core.FHTMLNS +
    "<input name='email' desc='The email address of the recipient.' required='true' />" +
    "<input name='subject' desc='An optional default subject to use for the the email.' />" +
      "<output desc='The text represented by the attribute value displayed as hyperlink.' />" +
    "</rsb:info>";
  return s;
}
public override string Format(string aval, string[] param) {
  string retval;
  
  // Check for input parameters 
  if (param.Length < 1)
     throw new RSBException(GeneralHelper.GetTypeName(this) , "Formatter accepts single valued parameter.");

  if (param.Length > 1) 
    retval = "<a href=\"mailto:" + param[0] + "?subject=" + param[1] 
        + "\">" + aval + "</a>";    
  else
    retval = "<a href=\"mailto:" + param[0] + "\">" + aval + "</a>";    
  return retval;
}


}
/// <summary> rsplit -- RSBFormatter </summary>
/// <description>
/// <para>Splits the rss:attr into tokens using the delimiter and returns the token at the given index, counting from the right.
/// </para>
/// <para>[class:rsplit delimiter="/" index="1"] --> "a/b/c" becomes "c"
/// </para>
/// </description>
public class rsplit : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string s;
  s =
    "<rsb:info " +
    "title='[rss:attr | rspit(delimiter, index)]' " +
    "desc='Splits the string represented by the attribute value, using the first parameter as a delimiter, into tokens, and returns the token at the index specified by the second parameter, counting from the right.'>" +
    Core.FSTRINGNS +
    "<input name='delimiter' desc='The string used as a separator for splitting the string into tokens.' required='true' />" +
    "<input name='index' desc='The index of the token requested, where the first token is at index 1.' required='true' />" +
    "<output desc='The requested token.'/>" +
    "</rsb:info>";
  return s;
}
public override string Format(string aval, string[] param) {
  // Check for input parameters   
  if (param.Length < 2)
    throw new RSBException(GeneralHelper.GetTypeName(this) , "Not enough arguments.");

  // the requested token, counting from the right
  int index;
  index = GeneralHelper.ParseIntOr(param[1],1);

  string retVal;
  if (index == 0 || GeneralHelper.IsNullOrEmpty(aval)) {
    retVal = Core.EMPTY;
  }
  else {
    // a space is the default delimiter
    string delimiter;
    delimiter = GeneralHelper.IsNullOrEmpty(param[0]) ? " " : param[0];

    string[] tokens;
    tokens = GeneralHelper.SplitTrimmedWith(aval, false, delimiter);
    int count;
    count = tokens.Length;

    if (index >= 1 && index <= count) {
      retVal = tokens[count - index];
    }
    else if (index < 0 && count + index >= 0) {
      // negative indexes count from the left
      retVal = tokens[-1 - index];
    }
    else {
      retVal = Core.EMPTY;
    }
  }
  return retVal;
}


}
/// <summary> rsubstring -- RSBFormatter </summary>
/// <description>
/// <para>Starts at the rss:attr from right and bits of the attribute.
/// </para>
/// <para>[class:rsubstring index="2"] --> If attribute is "value", this function would deliver "ue"
/// </para>
/// </description>
public partial class rsubstring : SingleValueNotNullFormatter, RSBFormatter {
public string Info() {
  string s;
  s =
    "<rsb:info " +
    "title='[rss:attr | substring(index[, length])]' " +
    "desc='Returns a substring of the attribute value starting at the index from right specified by the parameter.'>" +
    Core.FSTRINGNS +
    "<input name='index' desc='The index at which the substring starts from right.' required='true' />" +
    "<input name='length' desc='The length of characters from start index. The entire string to the end is returned if length is not specified.'/>" +
    "<output desc='The substring.'/>" +
    "</rsb:info>";
  return s;
}
public override string Format(string aval, string[] param) {
  // Check for input parameters   
  if (param.Length < 1)
     throw new RSBException(GeneralHelper.GetTypeName(this) , "Formatter accepts single valued parameter.");

  // start character  
  int startChar; 
  startChar = GeneralHelper.ParseIntOr(param[0],0);
  
  // length of the substring
  int len;
  len = param.Length > 1 ? GeneralHelper.ParseIntOr(param[1],-1) : -1;

  if (startChar >= 0 && aval.Length > startChar) 
  {
    if (len < 0) 
    {
      aval = TextHelper.Slice(aval, 0, aval.Length-startChar);
    }
    else 
    {
      len = Math.Min(aval.Length, startChar+len);
      aval = TextHelper.Slice(aval, aval.Length-len, aval.Length-startChar);
    }
  }
  
  string retVal;
  retVal = aval;
  return retVal;
}


}
/// <summary> s3link -- RSBFormatter </summary>
/// <description>
/// <para> Renders an s3 link to interface with Amazon's Simple Storage Service.
/// </para>
/// </description>
public partial class s3link : SingleValueFormatter, RSBFormatter {
public string Info() {
  string s;
  s =
    "<rsb:info " +
    "title='[ rss:attr | s3link(sharedkey, accesskey, bucket, path) ]' " +
    "desc='Retrieves the link required for S3.'>" +
    Core.FMISCNS +
    "<input name=sharedkey   desc='The shared key used to access Amazon.' required=true />" +
    "<input name=accesskey   desc='The access key used to access Amazon.' required=true />" +
    "<input name=bucket      desc='The bucket used to access Amazon.' required=true />" +
    "<input name=path        desc='The path within the bucket for your Amazon account.' required=true />" +
    "<output desc='The link required for S3.'/>" +
    "</rsb:info>";
  return s;
}
public override string Format(string aval, string[] param) {
  string retstring;
  
  if (param.Length < 4) 
    throw new RSBException("missingparameters" ,
      "You must provide at least a sharedkey, accesskey, bucket, and path in order to retrieve a link");
      
  retstring = "s3://"+param[2]+".s3.amazonaws.com/" + param[3] + "?SharedKey=" + param[0] + "&AccessKey=" + param[1];
  return retstring;
}


}
}
