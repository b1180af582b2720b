using MelmeTro;

namespace MelmeTro.ScriptportOps
{
  /// <summary>
  /// Reads back what SaveTranslationScript saved: the port's translation script as "data" (the
  /// Script port's settings form shows it in its editor); a port with no script gives no item.
  /// </summary>
  public class GetTranslationScript : RSBOperation
  {
    public string Info()
    {
      return @"<rsb:info desc='Gets the translation script of a port.'><input name=portid desc='Port ID' required=true /><output name=data desc='Script data' /></rsb:info>";
    }

    public void Exec(RSBContext context)
    {
      QuadeRix.ScriptPort port = (QuadeRix.ScriptPort)QuadeRix.Port2.GetPort(QuadeRix.DbHelper.ReadDataPath(context), context.GetInput("portid"));
      string path = port.GetScriptPath();
      if (QuadeRix.FileUtils.FileExists(path))
      {
        context.SetOutput("data", System.IO.File.ReadAllText(path));
        context.PushItem();
      }
    }
  }
}
