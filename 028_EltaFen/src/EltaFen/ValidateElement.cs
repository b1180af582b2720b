using System;

using MelmeTro;

namespace EltaFen {
  /// <summary>
  /// Handler for rsb:validate. Fails with a coded error when an item is missing, or when an
  /// attribute is absent or empty.
  /// </summary>
  internal sealed class ValidateElement : ExecutableNode {
    protected internal ConfigNode context;
    protected internal Formatter itemAttr = null;
    protected internal Formatter attrAttr = null;
    protected internal Formatter codeAttr = null;
    protected internal Formatter messageAttr = null;

    public ValidateElement(ConfigNode par) {
      context = par;
      ListCursor e = context.bindings.GetCursor();
      while(e.HasNext()){
        Cookie entry = (Cookie)e.Next();
        String name = entry.GetName();
        String val = entry.GetValue();
        // Names are lowercased first, so matching here is case-insensitive, and "attr" and
        // "desc"/"mes" also match by prefix.
        name = name.ToLower();
        if (name == "item") {
          itemAttr = new Formatter(val, context);
        }
        else if (name.StartsWith("attr")) {
          attrAttr = new Formatter(val, context);
        }
        else if (name == "code") {
          codeAttr = new Formatter(val, context);
        }
        else if (name.StartsWith("desc") || name.StartsWith("mes")) {
          messageAttr = new Formatter(val, context);
        } else {
          throw new LocatedRsbException("rsb:validate", "Unknown attribute " + name + ".", context);
        }
      }
      // At least one of item or attr is required. Code and message are optional.
      if (attrAttr == null && itemAttr == null) {
        throw new LocatedRsbException("rsb:validate", "Attribute 'item' or 'attr' must be specified for rsb:validate.", context);
      }
    }

    public ValidateElement(String item, String attr, String code, String message) {
      if (item != null) {
        itemAttr = new Formatter(item, null);
      }
      if (attr != null) {
        attrAttr = new Formatter(attr, null);
      }
      if (code != null) {
        codeAttr = new Formatter(code, null);
      }
      if (message != null) {
        messageAttr = new Formatter(message, null);
      }
    }

    public void Generate(BusContext ctx) {
      ctx.NotifyListener();
      ctx.SetLevel(context.lineNumber);
      Validate(this, ctx);
    }

    public static void Validate(ValidateElement node, BusContext ctx) {
      bool validateGood = true;
      String  attrName = "";
      String  itemName = "";
      FeedData rsbItem = null;

      //'item' was specified
      if (node.itemAttr != null){
        itemName = node.itemAttr.EvaluateRuntime(ctx);
        rsbItem = ctx.TryFindItem(itemName);
      }
      if (node.attrAttr != null){
        attrName = node.attrAttr.EvaluateRuntime(ctx);
        // For "x.y", item "x" replaces any item given by the item attribute, and attribute "y" is
        // checked.
        int j = attrName.IndexOf('.');
        if (j >= 0){
          itemName = ByteConverter.SubstringRange(attrName,0,j);
          rsbItem = ctx.TryFindItem(itemName);
          attrName = ByteConverter.SubstringFrom(attrName,j + 1);
        }
        //the item name was not specified...default to root
        else if (node.itemAttr == null){
          rsbItem = ctx.PopItem();
        }
      }

      if (validateGood && rsbItem == null) { validateGood = false; }
      if (validateGood && !ValueConverter.IsEmpty(attrName)) {
        // The attribute must exist and have a non-empty value to pass.
        if (validateGood && rsbItem.GetAttrCount(attrName) <= 0) { validateGood = false; }
        if (validateGood) { validateGood = !ValueConverter.IsEmpty(rsbItem.GetAttr(attrName)); }
      }
      if (!validateGood){
        String code = "rsb:validate";
        if (node.codeAttr != null){
          code = node.codeAttr.EvaluateRuntime(ctx);
        }
        // The default message names the attribute when there is one, otherwise the item, for
        // example "The x setting is required." A message attribute replaces it completely.
        String desc = "The ";
        if (ValueConverter.IsEmpty(attrName)){
          desc = desc + itemName;
        } else {
          desc = desc + attrName;
        }
        desc = desc + " setting is required.";
        if (node.messageAttr != null){
          desc = node.messageAttr.EvaluateRuntime(ctx);
        }

        throw new LocatedRsbException(code, desc, node.context);
      }
    }
    public void WriteCode(CodeWriter prt)
    {
      if (context != null)
      {
        prt.WriteLocationComment(context).NewLine();
      }
      prt.Write("RSBValidateKeyWord.Exec(").WriteCall("RSBValidateKeyWord", new object[] { itemAttr, attrAttr, codeAttr, messageAttr }).Write(", ").Pop().Write(")").EndStatement();
          
    }
  }
}
