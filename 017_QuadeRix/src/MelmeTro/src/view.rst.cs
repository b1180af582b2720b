/*
 * Streams a requested file back as a download, but only after the path has passed a folder check.
 * Exec starts with input.valid set to false. It then switches the flag to true when the file tests
 * as a child of one of the named port's send, receive, sent or log folders, or of the application
 * profile's data directory. With a valid path, an existing file gets no-cache download headers and
 * is written to the response. A missing file gets status 400, and an invalid path throws a "path"
 * error. Nothing ever sets the flag back to false, so a single folder match is enough.
 */
using System;
using System.IO;
using System.Web;
using System.Xml.Xsl;

using QuadeRix;

namespace MelmeTro.src {
 internal sealed class view_rst : HelpPageBase, IKeywordResolver {
  public view_rst() : base(null, null, null, "*") {
   OperationInfo eng = new OperationInfo("view.rst");
   eng.SetDefaultValidate(true);
   eng.Connect(@"<rsb:info description=""Returns a file for download"" treatas=""list"" >
<input name=""file"" description=""The file to retrieve."" required=""True"" />
<input name=""fileName"" description=""The name of the file."" required=""True"" />
<input name=""portid"" description=""The port name."" required=""False"" />
</rsb:info>");
   // The verb list passed here is empty.
   eng.SetMethods("");
   D(eng);
  }

  protected internal override void Exec(ScriptContext ctxi) {
    IFileAccessor ctx = ContextFactory.CreateWrapper();
    
    Boolean ___rsbRSD_cond1 = ctx == null || ctxi.Format.Validity.Depth() > 1;
    if (!___rsbRSD_cond1) {
      IDirectoryWriter response = ctx.CreateResponse();
      response.SetHeader("X-Frame-Options", "SAMEORIGIN");
    }
    
    // This reset has to come before both lookups, because the folder checks only ever set the flag
    // to true.
    SetTag.Execute(new SetTag(null, "input.valid", "false", null, null), ctxi);
    // input.file and input.portid go into the "input" item passed to portGetPorts and
    // portGetProfile, and the ischild tests read input.file.
    SetTag.Execute(new SetTag(null, "input.file", "[file]", null, null), ctxi);
    if (CheckStatement.EvaluateValue(new CheckStatement(null, "portid", "hasvalue", null, null, null, null), ctxi)) {
      SetTag.Execute(new SetTag(null, "input.portid", "[portid]", null, null), ctxi);
      // The port lookup only happens when portid has a value. Each port item returned is bound as
      // "port" and tested against all four of its folders.
      RSBCallKeyWord.Execute(new RSBCallKeyWord("portGetPorts", "input", "port", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, new ItemCallback((crsbctxi) => {
                if (MatchElement.IsMatch(new MatchElement("true", 0, "[input.file | ischild('[port.sendfolder]')]"), crsbctxi)) {
                  SetTag.Execute(new SetTag(null, "input.valid", "true", null, null), crsbctxi);
                }
                if (MatchElement.IsMatch(new MatchElement("true", 0, "[input.file | ischild('[port.receivefolder]')]"), crsbctxi)) {
                  SetTag.Execute(new SetTag(null, "input.valid", "true", null, null), crsbctxi);
                }
                if (MatchElement.IsMatch(new MatchElement("true", 0, "[input.file | ischild('[port.sentfolder]')]"), crsbctxi)) {
                  SetTag.Execute(new SetTag(null, "input.valid", "true", null, null), crsbctxi);
                }
                if (MatchElement.IsMatch(new MatchElement("true", 0, "[input.file | ischild('[port.logfolder]')]"), crsbctxi)) {
                  SetTag.Execute(new SetTag(null, "input.valid", "true", null, null), crsbctxi);
                }
                }), null, null, null), ctxi);
    }
    // The type "Application" is added to the same input item before the profile lookup, so
    // portGetProfile also receives any file and portid set above.
    SetTag.Execute(new SetTag(null, "input.type", "Application", null, null), ctxi);
    RSBCallKeyWord.Execute(new RSBCallKeyWord("portGetProfile", "input", "profile", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, new ItemCallback((crsbctxi) => {
                // The hasvalue guard skips the ischild test when the profile has no data
                // directory.
                if (CheckStatement.EvaluateValue(new CheckStatement(null, "profile.datadirectory", "hasvalue", null, null, null, null), crsbctxi)) {
                  if (MatchElement.IsMatch(new MatchElement("true", 0, "[input.file | ischild('[profile.datadirectory]')]"), crsbctxi)) {
                    SetTag.Execute(new SetTag(null, "input.valid", "true", null, null), crsbctxi);
                  }
                }
                }), null, null, null), ctxi);
    // The flag has to match "true" exactly. Any other value falls through to the thrown error.
    if (MatchElement.IsMatch(new MatchElement("[input.valid]", 0, "true"), ctxi)) {
      // The existence test reads [file], which is the same value the folder checks used through
      // input.file.
      if (MatchElement.IsMatch(new MatchElement("[file | fileexists]", 0, "true"), ctxi)) {
        SetTag.Execute(new SetTag(null, "_httpheaders.Pragma", "no-cache", null, null), ctxi);
        SetTag.Execute(new SetTag(null, "_httpheaders.Connection", "close", null, null), ctxi);
        SetTag.Execute(new SetTag(null, "_httpheaders.Content-Type", "application/force-download; charset=utf-8", null, null), ctxi);
        // The file name is URL-decoded, and its line breaks and quotes are dropped, before it goes
        // quoted into Content-Disposition.
        SetTag.Execute(new SetTag(null, "_httpheaders.Content-Disposition", "inline; filename=\"[fileName | urldecode | replace('0D','','true') | replace('0A','','true') | replace('\"','')]\"", null, null), ctxi);
        // The body is the file named by [file]. fileName only affects the Content-Disposition name
        // the client sees.
        SetTag.Execute(new SetTag(null, "_response.writefile", "[file]", null, null), ctxi);
      } else {
        // A path that passes the folder check but names no existing file gets 400 with this
        // description instead of an exception.
        SetTag.Execute(new SetTag(null, "_response.statuscode", "400", null, null), ctxi);
        SetTag.Execute(new SetTag(null, "_response.statusdescription", "File doesn't exist", null, null), ctxi);
      }
    } else {
      // The error is thrown with code "path" and the message "Invalid file path.".
      ThrowElement.Throw(new ThrowElement("path", "Invalid file path.", ""), ctxi);
    }
  }
  public HelpPageBase GetRootKeyWord() {
   HelpPageBase eng = this;
   return eng;
  }
  public void ExecRSB(ScriptContext ctxi) {
   HelpPageBase.ApplyContext(this, ctxi);
  }
     /// <summary>
     /// Returns the szDomain field of the given credentials value.
     /// </summary>
     internal static string ReadDomain<T0>(T0 credentials, int key, int seed) where T0 : nsoftware.Sys.Internal.Public.RASCREDENTIALS { return credentials.szDomain; }
 }
}
