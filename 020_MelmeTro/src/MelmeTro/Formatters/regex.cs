using System.Drawing.Design;



namespace MelmeTro.Formatters
{
	//Usage: <rss:attr formatter="regex(pattern)"/>
	//Returns the string that matches the regular expression pattern.
    public class regex :match
    {
    }
}
