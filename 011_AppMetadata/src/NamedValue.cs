/*
 * Name and value pair for query parameters; QueryItem joins the Name, Value and Text fields into
 * comma-separated lists.
 */
namespace App.Metadata {
  public class NamedValue {
    public string Name;
    public object Value;
    public int Index;
    public string Text;
    
    public NamedValue() {}
    
    public NamedValue(string name, object value) {
      this.Name = name;
      this.Value = value;
    }
  }
}
