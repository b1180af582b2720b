/*
 * Pairs one script file's exported metadata with the operation blocks it declares.
 */
namespace App.Metadata;


internal sealed class ScriptBundle
{
    internal ExportOptions
        Metadata = new ExportOptions();

    internal ObjectList
        Operations = new ObjectList();

    internal ScriptBundle()
    {
    }
}
