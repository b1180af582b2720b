/*
 * Settings for a port of type PDF, built on Port2. The static constructor maps the keys
 * automationenabled and templatefile to their display names and gives each key an empty default
 * unless it already has one. AddMissing applies those defaults after loading and before the base
 * save, so missing keys are filled. TemplateFileName returns empty when templatefile is unset.
 */
namespace QuadeRix {
//===================================================================================
public class PdfPortSettings: Port2 {
   public static TypedTable<string,string> KeyDisplayNames = new TypedTable<string,string>();
   public static TypedTable<string,string> DefaultValues = new TypedTable<string,string>();

   public PdfPortSettings(string t, string u): base(t, u) {
      this.SetPortType("PDF");
   }	
	
   static PdfPortSettings() {
      //present man hash table -> real db schema field
      KeyDisplayNames.Put("automationenabled", "AutomationEnabled");
      KeyDisplayNames.Put("templatefile", "TemplateFile");
      var mani = FileUtils.CopyMap(KeyDisplayNames);
      while (mani.HasNext()) { 
         var paraminfo =(string) mani.Next();
         if (DefaultValues.ContainsKey(paraminfo)== false ) 
            DefaultValues.Put(paraminfo,"");
      }
   }
   
   public string TemplateFileName() {
      return FileUtils.DefaultIfEmpty(GetValue("templatefile"), "");
   }

   public override bool IsActive() {
      bool parm = false ;

      return parm;
   }

   protected override void PrepareSave() {
      this.AddMissing(DefaultValues);
      base.PrepareSave();
   }

   protected override void OnLoaded() {
      this.AddMissing(DefaultValues);
      base.OnLoaded();
   }

}

//===================================================================================
}
