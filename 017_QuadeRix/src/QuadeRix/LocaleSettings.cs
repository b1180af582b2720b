/*
 * Holds a process-wide current locale and uses it to translate message text through an
 * IPathResolver. Format arguments are filled in after translation. CreateExceptionWithCause wraps
 * the result in an RSBException and, when a cause is given, also attaches the cause's text through
 * RestrictKeyword.
 */
using System;
using MelmeTro;
namespace QuadeRix {
	internal class LocaleSettings {
		public static string DefaultLocale="en";
		public static string FallbackLocale="jp";
		public static void SetLocale(string locale){
			string previous=currentLocale;
			lock(previous){
				currentLocale=locale;
			}
		}
		static string FormatText(string text,object[] args){
			string result="";
			// Null or empty text gives "" without calling string.Format.
			if(!FileUtils.IsNullOrEmpty(text)){
				result=string.Format(text,args);
			}
			return result;
		}
		public static string Localize(IPathResolver resolver,string text,object[] args){
			string result=text;
			// Translation is skipped when there is no resolver or when the locale equals
			// DefaultLocale exactly, compared ordinally and case-sensitively.
			if(!(resolver==null||string.Equals(currentLocale,DefaultLocale))){
				result=resolver.Localize(currentLocale,result);
			}
			// args must not be null. With no arguments the text is not passed to string.Format, so
			// literal braces survive.
			if(args.Length>0){
				result=LocaleSettings.FormatText(result,args);
			}
			return result;
		}
		public static RSBException CreateException(IPathResolver resolver,string code,string message,object[] args){
			return LocaleSettings.CreateExceptionWithCause(resolver,code,message,null,args);
		}
		public static RSBException CreateExceptionWithCause(IPathResolver resolver,string code,string message,Exception cause,object[] args){
			string text=LocaleSettings.Localize(resolver,message,args);
			RSBException exception=new RSBException(code,text,cause);
			if(cause!=null){
				RestrictKeyword.SetExceptionDetails<RSBException,string>(exception,FileUtils.ExceptionText(cause),84,'s');
			}
			return exception;
		}
		/// <summary>
		/// Static initializers run in textual order, and DefaultLocale comes first, so this starts
		/// as "en".
		/// </summary>
		static string currentLocale=DefaultLocale;
	}
}
