using System.Text;

namespace QuadeRix
{
    /// <summary>
    /// The mode and format constants are plain integers. ModeFirst and ModeSingle share the value
    /// 1, so the two cannot be told apart once stored.
    /// </summary>
    public class EdiSettings
    {
        public const int ModeDefault = 0;

        public const int ModeFirst = 1;
        
        public const int ModeSingle = 1;
        public const int ModeSecond = 2;

        public const int FormatDefault = 0;
        public const int FormatFirst = 1;
        public const int FormatSecond = 2;

        public EdiSettings()
        {
        }

        /// <summary>
        /// The name of the document translation type setting.
        /// </summary>
        public const string TranslationType = "translationtype";

        /// <summary>
        /// The name of the setting that indicates whether automation is enabled for this port.
        /// </summary>
        public const string AutomationEnabled = "automationenabled";

        /// <summary>
        /// The name of the 'schemas folder' setting.
        /// </summary>
        public const string SchemasFolder = "schemasfolder";

        /// <summary>
        /// The name of the 'data element separator' setting.
        /// </summary>
        public const string DataElementSeparator = "dataelementseparator";

        /// <summary>
        /// The name of the 'component element separator' setting.
        /// </summary>
        public const string ComponentElementSeparator = "componentelementseparator";

        /// <summary>
        /// The name of the 'seg terminator' setting.
        /// </summary>
        public const string SegmentTerminator = "segmentterminator";

        /// <summary>
        /// The name of the 'edi suffix' setting.
        /// </summary>
        public const string EdiSuffix = "edisuffix";

        /// <summary>
        /// The name of the 'xml suffix' setting.
        /// </summary>
        public const string XmlSuffix = "xmlsuffix";

        /// <summary>
        /// The name of the 'enable local file scheme' setting.
        /// </summary>
        public const string LocalFileScheme = "localfilescheme";

        /// <summary>
        /// The name of the 'include XML comments' setting.
        /// </summary>
        public const string IncludeXmlComments = "includexmlcomments";

        /// <summary>
        /// The name of the 'json use id' setting.
        /// </summary>
        public const string JsonUseId = "jsonuseid";

        /// <summary>
        /// The name of the 'encoding' setting.
        /// </summary>
        public const string Encoding = "encoding";

        /// <summary>
        /// The name of the 'route acks to port' setting.
        /// </summary>
        public const string RouteAcksToPort = "routeackstoport";
    }
}
