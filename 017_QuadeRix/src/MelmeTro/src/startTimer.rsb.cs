/*
 * Starts a timer for the port automation service. Exec sets X-Frame-Options and captures settings
 * text into the settings item. It then looks up the AS2 profile through profile.rsd, capturing
 * settings again for each result. Finally it calls timerStart with the service url and an interval
 * taken from settings.heartbeatinterval.
 */
using System.Drawing;
using System.Web;
using System.Data.SqlTypes;
using System.Security.Principal;
using System.Web.UI;
using System.Resources;
using MelmeTro;
using QuadeRix;
namespace MelmeTro.src {
  internal sealed class startTimer_rsb : HelpPageBase, IKeywordResolver {
    internal sealed class ConnectionState2 {
      internal int Code;
      internal string Name;
      internal string Value;
      internal string Label;
      internal long Size;
      internal byte[] Data;
      internal byte[] Header;
      internal ConnectionState2() {
      }
    }
    public startTimer_rsb() : base(null, null, null, "*") {
    }
    protected internal override void Exec(ScriptContext ctxi) {
      IFileAccessor rsp = ContextFactory.CreateWrapper();
      if (ctxi.Format.Validity.Depth() <= 1 && rsp != null) {
        IDirectoryWriter gho1 = rsp.CreateResponse();
        if (gho1 != null) {
          gho1.SetHeader("X-Frame-Options", "SAMEORIGIN");
        }
      }
      // The config field is swapped for a fresh buffer, its bytes are decoded as UTF-8 into
      // settings, and the finally block puts the previous field back even if a step throws.
      InputStream prw = null;
      try {
        StreamBuffer srm = new StreamBuffer();
        prw = ctxi.GetConfigField();
        ctxi.SetConfigField(srm);
        string settingsText = FileUtils.BytesToUtf8(srm.ToArray());
        SetTag.Execute(new SetCodeTag("settings", null, settingsText, null, null), ctxi);
      } finally {
        ctxi.SetConfigField(prw);
      }
      // Setting input.type to AS2 before the call makes profile.rsd receive that type as part of
      // its input item.
      SetTag.Execute(new SetTag(null, "input.type", "AS2", null, null), ctxi);
      RSBCallKeyWord.Execute(new RSBCallKeyWord("~/api/profile.rsd", "input", "o", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, new ItemCallback(delegate(ScriptContext ctxi_1) {
        StreamBuffer srm1;
        InputStream prw1 = null;
        try {
          srm1 = new StreamBuffer();
          prw1 = ctxi_1.GetConfigField();
          ctxi_1.SetConfigField(srm1);
          string content = FileUtils.BytesToUtf8(srm1.ToArray());
          SetTag.Execute(new SetCodeTag("settings", null, content, null, "o"), ctxi_1);
        } finally {
          ctxi_1.SetConfigField(prw1);
        }
      }), null, null, null), ctxi);
      SetTag.Execute(new SetTag(null, "input.url", "portAutomationService", null, null), ctxi);
      // The interval is a bracket expression, so it resolves from whatever settings holds when
      // timerStart runs.
      SetTag.Execute(new SetTag(null, "input.interval", "[settings.heartbeatinterval]", null, null), ctxi);
      RSBCallKeyWord.Execute(new RSBCallKeyWord("timerStart", "input", null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, null, null, null, null), ctxi);
    }
    public HelpPageBase GetRootKeyWord() { return this; }
    public void ExecRSB(ScriptContext ctxi) { HelpPageBase.ApplyContext(this, ctxi); }

      /// <summary>
      /// Returns the absolute value of places and ignores both keys, so -7 gives 7; Math.Abs throws
      /// OverflowException for int.MinValue.
      /// </summary>
      internal static int ComputeChecksum(int places, int key1, int key2)
      {
          return System.Math.Abs(places);
      }
  }
}
