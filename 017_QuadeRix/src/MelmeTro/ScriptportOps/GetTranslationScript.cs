using MelmeTro;

namespace MelmeTro.ScriptportOps
{
  /// <summary>
  /// The translation script of a Script port, as SaveTranslationScript keeps it: one item with
  /// its text, none while the port has no script yet (the settings page then shows the sample).
  /// </summary>
  public class GetTranslationScript : RSBOperation
  {
    public string Info()
    {
      return @"<rsb:info desc='Get the translation script.'><input name=portid      desc='Port ID' required=true /><output name=data        desc='Script data' /></rsb:info>";
    }

    public void Exec(RSBContext context)
    {
      QuadeRix.ScriptPort port = (QuadeRix.ScriptPort)QuadeRix.Port2.GetPort(QuadeRix.DbHelper.ReadDataPath(context), context.GetInput("portid"));
      if (!QuadeRix.FileUtils.FileExists(port.GetScriptPath()))
      {
        return;
      }
      context.SetOutput("data", QuadeRix.FileUtils.ReadAllText(port.GetScriptPath()));
      context.PushItem();
    }
  }
}
