/*
 * Tests the attribute value against a wildcard pattern and returns one of two strings the caller
 * can choose. These default to true and false.
 */
using System;
using MelmeTro;

namespace MelmeTro.Formatters
{
  public class ifmatches : SingleValueNotNullFormatter, RSBFormatter
  {
    public string Info()
    {
      string info = "<rsb:info title='[rss:attr | ifmatches(value[, ifmatch][, ifnotmatch])]' desc='Returns true (or ifmatch) if the attribute value matches the first parameter, otherwise false (or ifnotmatch).'>" +
        "<ns prefix=String         name=http://www.melmetro.com/formatters/string />" +
        "<input name='value'      desc='The value that will be compared with the attribute value.' required='true' />" +
        "<input name='ifmatch'    desc='The optional value returned if the attribute value matches the parameter value.' default='true'  />" +
        "<input name='ifnotmatch' desc='The optional value returned if the attribute value does not match the parameter value.' default='false' />" +
        "<output desc='The result of the match.'/>" +
        "</rsb:info>";
      return info; 
    }
  
    
    public override string Format(string aval, string[] param)
    {
      string ifmatch = "true";
      string ifnotmatch = "false";

      // The pattern is required. The return strings are positional, so ifnotmatch can only be set
      // when ifmatch is also given.
      if(param.Length < 1) throw new RSBException((this).ToString(), "You must set at least one parameter.");
      if(param.Length > 1) ifmatch = param[1];
      if(param.Length > 2) ifnotmatch = param[2];

      // The test is a wildcard match through WildcardMatcher rather than plain equality. The
      // attribute value is the subject and param[0] is the pattern.
      return ( Formattersu.WildcardMatcher.IsWildcardMatch(aval,param[0])    ? ifmatch : ifnotmatch);
    }

  }

}
