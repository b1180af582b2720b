/*
 * Inherits Comparer unchanged, so it formats the current date under the title date.
 */
namespace MelmeTro.Formatters
{
    public class date : Comparer
    {
    }
}
