/*
 * Declares an item of named attributes, each of which may hold several values. Attributes can be
 * addressed by name or by integer position, with a second index for repeated values. The item also
 * exposes prefix namespaces, clearing by prefix and copying from another item. A key table and a
 * value list can be read or replaced directly.
 */
using System;
using System.Collections;

namespace MelmeTro {
  public interface RSBItem {
    String GetNamespace(String prefix);
    void SetNamespace(String prefix, String ns);
    String GetAttr(String attr);
    String GetAttr(String attr, int index);
    int GetAttrCount(String attr);
    String[] ListAttrs();
    String[] ListAttrs(String prefix);
    void SetAttr(String name, String value);
    void SetAttr(String name, String value, int index);
    void SetAttr(int index, String value);
    void SetAttr(int index, String value, int arrayIndex);
    void ClearAttrs(String prefix);
    void CopyFrom(RSBItem item);

    void UseVectorItem(bool type);
    bool IsVectorItem();

    Hashtable GetKeyIndex();
    void SetKeyIndex(Hashtable h);

    ArrayList GetValues();
    void SetValues(ArrayList v);

    /// <summary>
    /// GetAttrIndex takes a name and returns the int that the index-based overloads below take.
    /// </summary>
    int GetAttrIndex(String attr);
    void AppendAttr(String name, String value);
    void SetAttrValues(String name, ArrayList value);

    String GetAttr(int index);
    String GetAttr(int index, int arrayIndex);
    int GetAttrCount(int index);
  }
}
