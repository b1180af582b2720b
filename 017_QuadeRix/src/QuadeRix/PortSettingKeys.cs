/*
 * Constant strings for the PDF port type and its two setting keys, matching the literals that
 * PdfPortSettings uses.
 */
namespace QuadeRix {
//===================================================================================
public class PortSettingKeys {
   public const string PdfType="PDF";
   public const string AutomationEnabledKey ="automationenabled";
   public const string TemplateFileKey =  "templatefile";
}
//===================================================================================
}
