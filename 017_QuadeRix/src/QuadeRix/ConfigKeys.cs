/*
 * Constant names for the Excel port type and its two lowercase setting keys.
 */
namespace QuadeRix
{
	public class ConfigKeys
	{
		public const string ExcelType = "Excel";
		
		public const string AutomationEnabledKey = "automationenabled";
		
		public const string TemplateFileKey = "templatefile";

		public ConfigKeys()
		{

		}
	}
}
