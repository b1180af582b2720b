namespace MelmeTro.Formatters
{
    //Usage: <rss:elem formatter="regexmatch(pattern,int_group)"/>
    //Returns the string that matches the regular expression pattern.
    public class regexmatch :match
    {
    }
}
