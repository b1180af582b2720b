/*
 * Declares the renderTemplate.rsb operation, which takes five required inputs and renders a
 * template file to an output path. Exec repeats the referer/host check, which answers 403 and
 * stops on failure, and the X-Frame-Options step. It then copies PortId, MessageId and FilePath
 * into an item named input. Finally it hands that item, with the Template and OutputPath values,
 * to TemplateRenderer.
 */
using QuadeRix;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Web.UI;



namespace MelmeTro.src {
using MelmeTro;

internal sealed class renderTemplate_rsb : HelpPageBase, IKeywordResolver
{

    public renderTemplate_rsb() : base( null, null, null, "*")
    {
        OperationInfo rsbInfo;



        rsbInfo = new OperationInfo( "renderTemplate.rsb");
        rsbInfo.SetDefaultValidate( true);

        rsbInfo.Connect( @"<rsb:info title=""RenderTemplate"" description=""render template"" treatas=""list"" >
<input name=""PortId"" description=""The port id."" required=""True"" />
<input name=""MessageId"" description=""The message id."" required=""True"" />
<input name=""FilePath"" description=""The data file path."" required=""True"" />
<input name=""Template"" description=""The template path."" required=""True"" />
<input name=""OutputPath"" description=""The output file path."" required=""True"" />
</rsb:info>");
        // An empty string is passed here, whereas the refresh operation restricts itself to post.
        rsbInfo.SetMethods( "");
        D( rsbInfo);
        return;
    }
    protected internal override void Exec(ScriptContext ctxi)
    {
        IFileAccessor webCtxi_1;
        bool exists_1;
        IFileInfoReader dev_1;
        string referer_1;
        string host_1;
        IDirectoryWriter webRsp_1;
        IFileAccessor webCtxi_2;
        IDirectoryWriter webRsp_2;
        // Same guard as the refresh operation: it is checked only when a wrapper exists and the
        // validity depth is at most 1.
        if((webCtxi_1 = ContextFactory.CreateWrapper()) != null && ctxi.Format.Validity.Depth() <= 1) {
            dev_1 = webCtxi_1.CreateRequest();
            exists_1 = dev_1 != null;
            if(exists_1) {
                referer_1 = dev_1.GetFormValue( "referer");
                host_1 = dev_1.GetFormValue( "host");
                if(RsbUtilities.IsNullOrEmpty( referer_1) || !RsbUtilities.IsRefererFromHost(referer_1, host_1)) {
                    webRsp_1 = webCtxi_1.CreateResponse();
                    exists_1 = webRsp_1 != null;
                    if(exists_1) {
                        webRsp_1.SetStatusCode2( 403);
                    }
                    return;
                }
            }
        }
        if((webCtxi_2 = ContextFactory.CreateWrapper()) != null && ctxi.Format.Validity.Depth() <= 1) {
            webRsp_2 = webCtxi_2.CreateResponse();
            webRsp_2.SetHeader( "X-Frame-Options", "SAMEORIGIN");
        }
        // These tags must run before rendering, because the renderer is given the item name input
        // and reads these values from it.
        SetTag.Execute( new SetTag( null, "input.PortId", "[PortId]", null, null), ctxi);
        SetTag.Execute( new SetTag( null, "input.MessageId", "[MessageId]", null, null), ctxi);
        SetTag.Execute( new SetTag( null, "input.FilePath", "[FilePath]", null, null), ctxi);
        // Template and OutputPath are passed straight to the renderer as bracketed input names
        // rather than being copied into the input item.
        TemplateRenderer.RenderTemplate( new TemplateRenderer( "[Template]", null, "input", null, null, "[OutputPath]", null, false, I(), null, null), ctxi);
    }

    /// <summary>
    /// Returns this instance, so the operation acts as its own root; ExecRSB below applies it
    /// directly to the given context.
    /// </summary>
    public HelpPageBase GetRootKeyWord() {
        return this;
    }
    public void ExecRSB( ScriptContext ctxi) {
        HelpPageBase.ApplyContext( this, ctxi);
    }
}

}
