/*
 * Translates and formats message text, then wraps it in RSBException instances. The static
 * currentLanguage field starts as K. C(string) replaces it. The text overload of C and both L
 * overloads read it on every call to decide whether the translator is used.
 */
using System;
namespace shared30f
{
 class IQn {
 public static void C ( string language) {
 string previous = IQn . currentLanguage;
System . Threading . Monitor . Enter ( previous ) ;
 try
   {
 IQn . currentLanguage = language;
}
 finally
 {
System . Threading . Monitor . Exit ( previous ) ;
}
}
/// <summary>
/// An empty string is returned for a null or empty format, so string.Format never sees one;
/// otherwise args fill its placeholders.
/// </summary>
private static string FormatText ( string format, object [ ] args ) {
 string text = "";
 if ( ! ( string . IsNullOrEmpty ( format ) ) )
 {
 text = string . Format ( format, args );
}
return text;
}
public static string C ( zC translator, string message, object [ ] args ) {
 string text = message;
 // The translator is skipped when it is null or when the current language equals K ordinally, so
 // with "en" the message passes through unchanged.
 if ( translator != null && !
StringComparer . Ordinal . Equals ( IQn . currentLanguage , IQn . K ) )
 {
 text = translator . xL ( IQn . currentLanguage, text );
}
 // A null args array throws here, since its Length is read. With zero args, braces in the message
 // stay literal.
 if ( args . Length > 0 )
 {
 text = IQn . FormatText ( text, args );
}
return text;
}
public static MelmeTro . RSBException L ( zC translator, string code, string message, object [ ] args ) {
// Forwards with a null inner exception, so the extra YC.m step in the longer overload does not
// run.
return IQn . L ( translator, code, message, null, args );
}
public static MelmeTro . RSBException L ( zC translator, string code, string message, Exception inner, object [ ] args ) {
MelmeTro . RSBException error = null;
error = new MelmeTro . RSBException ( code, IQn . C ( translator, message, args ), inner );
if ( inner != null )
{
 YC . m < string , MelmeTro . RSBException > ( error, IQY . dF ( inner ), 307, 342 );
}
return error;
}
public static string K = "en";
public static string bsb = "jp";
private static string currentLanguage = IQn . K;
}
}
