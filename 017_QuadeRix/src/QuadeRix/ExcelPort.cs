/*
 * Represents a port of type Excel. A static table maps each lowercase setting key to a display
 * name, and a second table gives each key in it an empty default. Defaults are merged in both
 * after loading and before saving, so settings missing from storage read as empty strings.
 */
namespace QuadeRix
{
	public class ExcelPort : Port2
	{
		public static TypedTable<string, string> KeyMap;
		
		public static TypedTable<string, string> Defaults;
		
		public ExcelPort(string portId, string dataPath) : base(portId, dataPath)
		{
			this.SetPortType("Excel");
		}

		static ExcelPort()
		{
			KeyMap = new TypedTable<string, string>();
			Defaults = new TypedTable<string, string>();
			KeyMap.Put("automationenabled", "AutomationEnabled");
			KeyMap.Put("templatefile", "TemplateFile");

			object TMP1 = FileUtils.CopyMap<string, string>(KeyMap);
			while ( (TMP1 as ListCursor).HasNext() )
			{
				object TMP2 = (string)(TMP1 as ListCursor).Next();
				bool TMP3 = Defaults.ContainsKey(TMP2 as string);
				if (!TMP3)
					Defaults.Put( TMP2 as string, "");
			}
		}

		public string GetTemplateFile()
		{
			// An unset template file reads as an empty string.
			object a = FileUtils.DefaultIfEmpty((string)GetValue("templatefile"), "");
			return a as string;
		}

		public override bool IsActive()
		{
			bool a = false;
			
			return a;
		}
		
		protected override void PrepareSave()
		{
			this.AddMissing(Defaults);
			
			base.PrepareSave();
		}

		protected override void OnLoaded()
		{
			this.AddMissing(Defaults);
			
			base.OnLoaded();
		}

	}
}
