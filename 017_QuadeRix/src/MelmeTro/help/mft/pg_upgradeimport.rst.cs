/*
 * Renders one static help page about importing earlier partner profiles as fixed HTML. When the
 * page runs, Exec may first set an X-Frame-Options header on the response. It then writes the
 * whole page markup, followed by an empty pair of begin and end content markers, all through
 * PrintElement.WriteOutput against the same ScriptContext. GetRootKeyWord hands back the page
 * itself, and ExecRSB passes the page and its context to HelpPageBase.ApplyContext. The nested
 * types only hold fields and have no behaviour of their own.
 */
namespace MelmeTro.help.mft {
    using System;
    using System.Security;


    using QuadeRix;

        
/// <summary>
/// The base constructor receives three nulls and a "*" argument, and the page declares no instance
/// fields, so every call works only from the ScriptContext it is given.
/// </summary>
internal sealed class pg_upgradeimport_rst : HelpPageBase, IKeywordResolver{
    public pg_upgradeimport_rst() : base(null, null, null, "*") {
        
    }
    
    /// <summary>
    /// The header step runs before any markup is written, because HTTP response headers go out
    /// ahead of the body. The page literal comes next and the two marker elements last, so
    /// reordering these calls changes the emitted document.
    /// </summary>
    protected internal override void Exec(ScriptContext ctxi) {
        
// ----------------------------------------
// This resource contains RST content that is intended to be accessed by a web browser.

IFileAccessor resp = ContextFactory.CreateWrapper();
// The header is set only when a wrapper is available and the context's Format.Validity depth is at
// most 1. At a greater depth, or with a null wrapper, the page is written without touching
// response headers.
if (resp != null && ctxi.Format.Validity.Depth() <= 1) {
    IDirectoryWriter headers = resp.CreateResponse();
    
    // Clickjacking mitigation
    headers.SetHeader("X-Frame-Options","SAMEORIGIN");    

}

// The full page is one literal: stylesheets, layout table, help text and script includes. Its
// relative paths such as ../lib/ resolve against the URL the page is served from, so serving the
// page from another location breaks its styles and scripts.
PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1> Importing Profile Information</h1>\r\n\r\n\r\n\r\n\r\r\n<p>If you are upgrading from an earlier version of the AS2 Connector, SFTP Connector, or other previous versions, there are several methods by which you can detect and import your existing partner profile configurations.\r\n\r\n\r\r\n<h2>Import Automatically</h2>\r\r\n</p>\r\r\n\r\r\n<p>If you are installing the Windows edition of MelmeTro Connect on a machine where a previous version of the application was installed, the installation program will attempt to detect the installation of the previous version and offer you the opportunity to import your profile settings from it. If a partner profile is detected that is of the same name as one already configured in MelmeTro Connect, this process will create a duplicate entry with a number appended to the identifying field to ensure that it is unique. You can safely delete duplicate profiles after they are imported.\r\n\r\n\r\r\n<h2>Import Using the Administration Console</h2>\r\r\n</p>\r\r\n\r\r\n<p>If you are installing MelmeTro Connect where no trading partners are yet configured, you will be presented with a button in the Ports section to import the profiles from an older installation of the connector application.\r\nIn the resulting dialog, select the data folder of your old installation to import profiles from it.\r\n\r\n\r\r\n<h2>Import Using the importProfiles API</h2>\r\r\n</p>\r\r\n\r\r\n<p>The importProfiles API is a useful option if you have already created a few ports. You will need to provide the location of the data folder where your old profile information is stored as the DataDirectory argument to the API. There is also an optional DuplicateAction parameter that you can pass to tell the application how to react when an existing profile of that name is already configured in MelmeTro Connect. For example, if your previous installation of the connector was in the default installation path and you wish to overwrite any matching profiles you find when importing, you can enter the following into your browser:</p>\r\r\n\r\r\n<p><br/><pre>http://localhost:8001/api.torratia/importProfiles?DataDirectory=C:\\Program Files\\MelmeTro\\MelmeTro Server\\data&DuplicateAction=Overwrite&@x-http-method=POST</pre>\r\n\r\nAlternatively, you can call this API from code. JavaScript and CURL examples are provided in the API section of the application. In this section, you will find a number of APIs that extend the functionality of MelmeTro Connect that you can access from outside of the application through service calls.  \r\n</p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);

// Nothing is written between the begin and end markers; any content meant to sit inside them would
// go between these two calls.
PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);


PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        
        
    }
    

    /// <summary>
    /// Returns the page instance itself, so the resolver's root keyword is this same object and not
    /// a separate one.
    /// </summary>
    public HelpPageBase GetRootKeyWord() {
        return this;
    }


    
    /// <summary>
    /// All work is left to HelpPageBase.ApplyContext with this page and the caller's context;
    /// nothing is written here directly.
    /// </summary>
    public void ExecRSB(ScriptContext ctxi) {
        HelpPageBase.ApplyContext(this, ctxi);
    }

    /// <summary>
    /// Per-operation field bag with an empty constructor, so each field starts as null, 0 or false
    /// until a caller assigns it.
    /// </summary>
    internal sealed class CryptoState {
        internal ElementList Context;
        internal ContentInfoParser Header;
        internal System.Security.Cryptography.ICryptoTransform Transform;
        internal int Offset;
        internal byte[] Buffer;
        internal bool IsFinal;
        internal ByteBuffer5 Options;
        internal Base64Decoder Output;
        internal string Label;
        internal string Source;
        internal IFileErrorSink Mode;
        internal CryptoState() {
        }
    }

    /// <summary>
    /// Holds two SecHandleHolder references, Session and Credentials, and both stay null until set.
    /// </summary>
    internal sealed class KeyPairHolder {
        internal SecHandleHolder Session;
        internal SecHandleHolder Credentials;
        internal KeyPairHolder() {
        }
    }

    /// <summary>
    /// Wraps a single IPublicEventSink reference, which is null after construction.
    /// </summary>
    internal sealed class NodeHolder {
        internal IPublicEventSink Record;
        internal NodeHolder() {
        }
    }

    /// <summary>
    /// LayoutKind.Auto lets the runtime reorder these fields, so the struct can't be handed to
    /// native code that expects a fixed layout. As a struct it is copied on assignment, and changes
    /// to Index, Count or IsActive on a copy don't reach the original.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    internal struct ScanState {
        internal ListClearer Entry;
        internal int Index;
        internal bool IsActive;
        internal int Count;
    }
}

}
