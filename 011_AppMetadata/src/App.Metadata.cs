/*
 * Provides a growable byte buffer and a small XML object model: attributes, namespace
 * declarations, and element nodes that link their children in a doubly linked list. An XmlNode
 * keeps XmlAttribute objects in Attributes and XmlNamespaceDeclaration2 objects in Namespaces.
 * SelectNode resolves one location step against a node. It resolves any prefix through
 * LookupNamespaceUri, which walks up the parent chain. It then filters children with MatchesName,
 * HasAttribute or a position, and may repeat the search from the node it found. AppendChild,
 * InsertAfter, InsertFirst and RemoveChild share firstChild, lastChild, childCount and
 * PendingRemovals, which must stay in step. ByteBuffer stands on its own and shares no state with
 * the XML types.
 */
namespace App.Metadata
{
  using System;

  /// <summary>
  /// Bytes in use are buffer[0..length); the rest of the array is spare capacity. Write methods
  /// return this, so calls can be chained.
  /// </summary>
  internal sealed class ByteBuffer
  {
    private byte[] buffer;
    private int length;
    private int mark;
    private string encodingName = TextEncoder.ux().WebName;
    /// <summary>
    /// When true, EnsureCapacity forces a garbage collection after every growth; nothing in this
    /// class sets it.
    /// </summary>
    private bool collectOnGrow = false;

    internal ByteBuffer()
    {
      // No growth happens until a write would pass 256 bytes in total.
      buffer = new byte[256];
      mark = -1;
    }

    /// <summary>
    /// Throws on null data, because data.Length is read before Write can apply its null check.
    /// </summary>
    internal ByteBuffer WriteBytes(byte[] data)
    {
      ByteBuffer result = Write(data, 0, data.Length);
      return result;
    }

    /// <summary>
    /// Treats end as exclusive, so count is end - start; for example start 2 and end 5 place three
    /// source bytes at positions length..length+2. Null data leaves the buffer unchanged and still
    /// returns this.
    /// </summary>
    internal ByteBuffer Write(byte[] data, int start, int end)
    {
      bool isNull;
      ByteBuffer result;

      isNull = data == null;

      if(!isNull)
      {
        int count;

        count = end - start;
        // Capacity must exist before the bytes are placed at offset length, or the destination
        // range would be past the array end.
        EnsureCapacity(count);
        TimeUtil2.CopyArray(data, start, buffer, length, count);
        length += count;
      }

      result = this;

      return result;
    }

    /// <summary>
    /// Goes through WriteBytes, so it follows the same appending rules as any other byte array.
    /// </summary>
    internal ByteBuffer WriteInt(int value)
    {
      ByteBuffer result = WriteBytes(TextEncoder.uL(value));
      return result;
    }

    /// <summary>
    /// Grows only when length + count exceeds the current array size, then allocates a quarter
    /// extra so that repeated small writes do not reallocate each time.
    /// </summary>
    private void EnsureCapacity(int count)
    {
      int needed;

      needed = length + count;

      if(buffer.Length < needed)
      {
        byte[] grown;

        // Example: length 250 and count 20 give needed 270, so the new array holds 270 + 67 = 337
        // bytes; only the first length bytes are carried over.
        grown = new byte[needed + needed / 4];
        TimeUtil2.CopyArray(buffer, 0, grown, 0, length);
        buffer = grown;

        if(collectOnGrow)
        {
          System.GC.Collect();
        }
      }
    }

    /// <summary>
    /// Allocates a fresh array of exactly length bytes, so the caller's copy is not tied to later
    /// growth of buffer.
    /// </summary>
    internal byte[] ToArray()
    {
      byte[] result;

      result = new byte[length];
      TimeUtil2.CopyArray(buffer, 0, result, 0, length);

      return result;
    }
  }

  /// <summary>
  /// Holds the four parts of an attribute as public fields. The parameterless constructor fills
  /// them with empty strings so that ToString and MatchesName can call string members without null
  /// checks.
  /// </summary>
  internal sealed class XmlAttribute : CloneableBase
  {
    internal string LocalName, NamespaceUri, Prefix, Value;
  
    public XmlAttribute(string localName, string namespaceUri, string prefix, string value)
    {
      this.LocalName = localName;
      this.NamespaceUri = namespaceUri;
      this.Prefix = prefix;
      this.Value = value;
    }
  
    public XmlAttribute()
    {
      LocalName = "";
      NamespaceUri = "";
      Prefix = "";
      Value = "";
    }
  
    public string GetLocalName()
    {
      string result; result = LocalName;
      return result;
    }
  
    public string GetPrefix()
    {
      string result; result = Prefix;
      return result;
    }
  
    public string GetValue()
    {
      string result; result = Value;
      return result;
    }
  
    /// <summary>
    /// A colon after the first character switches to comparing against "Prefix:LocalName";
    /// otherwise only LocalName is compared and the prefix is ignored. With Prefix "x" and
    /// LocalName "id", both "x:id" and "id" match, while ":id" is compared whole against LocalName.
    /// </summary>
    public bool MatchesName(string name)
    {
      bool result;

      if(name.IndexOf(":") > 0)
      {
        result = name.Equals(Prefix + ":" + LocalName);
      }
      else
      {
        result = name.Equals(LocalName);
      }

      return result;
    }

    /// <summary>
    /// A string argument is matched by name; another attribute is equal when NamespaceUri and
    /// LocalName agree, regardless of prefix and value; anything else falls back to the base
    /// comparison.
    /// </summary>
    public override bool Equals(object obj)
    {
      XmlAttribute other;
      bool result;

      if(obj is string)
      {
        result = MatchesName((string)obj);
      }
      else
      {
        if(obj is XmlAttribute)
        {
          other = (XmlAttribute)obj;
          result = NamespaceUri.Equals(other.NamespaceUri) && LocalName.Equals(other.LocalName);
        }
        else
        {
          result = base.Equals(obj);
        }
      }
      
      return result;
    }

    public override int GetHashCode()
    {
      int result;
      result = base.GetHashCode();
      
      return result;
    }

    public override string ToString()
    {
      TextBuilder builder;
      char quote;
      string result;

      builder = new TextBuilder();

      if(Prefix.Length > 0)
      {
        builder.uk(Prefix + ":");
      }

      // Single quotes are chosen when the value contains a double quote, so a value of a"b is
      // wrapped as 'a"b'; otherwise double quotes are used.
      quote = Value.IndexOf("\"") >= 0 ? '\'' : '"';

      builder.uk(LocalName + "=" + quote + Value + quote);

      result = builder.Nq();

      return result;
    }

    /// <summary>
    /// Shallow copy; every field is a string, so the clone and the original hold the same string
    /// objects.
    /// </summary>
    public override object Clone()
    {
      object result;
      result = MemberwiseClone();
      
      return result;
    }
  }

  /// <summary>
  /// Element node whose children form a doubly linked list through firstChild, lastChild and the
  /// sibling fields, with childCount adjusted by the insert and remove methods.
  /// </summary>
  internal sealed class XmlNode : CloneableBase
  {
    private XmlNode parent, previousSibling, nextSibling, firstChild, lastChild;
    internal ObjectList Namespaces;
    internal ObjectList Attributes;
    internal int Line, Column, LinePosition, Depth, Offset;
    private int childCount;
    /// <summary>
    /// True when the node built its own NodeName, false when the caller's NodeName object was
    /// stored as passed.
    /// </summary>
    private bool ownsName;
    private NodeName nodeName;
    /// <summary>
    /// Nodes that RemoveChild was asked to remove while they claimed this parent but were not
    /// linked in; InsertAfter refuses to link any node listed here.
    /// </summary>
    internal ObjectList PendingRemovals = new ObjectList();
    internal TextBuilder TextBuffer = new TextBuilder(16);

    internal object UserData = null;
    internal XmlDocument Document = null;

    /// <summary>
    /// Parent, sibling and child links stay null and Document stays null; only the lists and the
    /// name start out non-null.
    /// </summary>
    public XmlNode()
    {
      Namespaces = new ObjectList();
      Attributes = new ObjectList();
      nodeName = new NodeName();
      ownsName = true;
    }

    public XmlNode(XmlNode parent, string namespaceUri, string prefix, string localName, string qualifiedName, ObjectList attributes, ObjectList namespaces, int line, int linePosition, XmlDocument document,
      int offset)
    {
      this.parent = parent;
      
      nodeName = new NodeName(localName, qualifiedName, namespaceUri, prefix);
      ownsName = true;

      this.Attributes = attributes;
      this.Namespaces = namespaces;
      this.Line = line;
      this.LinePosition = linePosition;
      this.Document = document;
      this.Offset = offset;
    }

    internal XmlNode(XmlNode parent, NodeName name, ObjectList attributes, ObjectList namespaces, int line, int linePosition, XmlDocument document, int offset)
    {
      this.parent = parent;
      nodeName = name;
      ownsName = false;
      this.Attributes = attributes;
      this.Namespaces = namespaces;
      this.Line = line;
      LinePosition = linePosition;
      this.Offset = offset;
      this.Document = document;
    }

    /// <summary>
    /// Compares by reference along the sibling chain, so an equal-looking but distinct node is not
    /// found.
    /// </summary>
    public bool ContainsChild(XmlNode node)
    {
      XmlNode child;

      child = firstChild;
      
      while(child != null)
      {
        if(ReferenceEquals(node, child))
        {
          return true;
        }
        
        child = child.nextSibling;
      }
      
      return false;
    }

    public string GetLocalName()
    {
      string result; 
      result = nodeName.c;

      return result;
    }
  
    public string GetPrefix()
    {
      string result; 
      result = nodeName.N;

      return result;
    }

    public string GetNamespaceUri()
    {
      string result; 
      result = nodeName.q;

      return result;
    }

    /// <summary>
    /// Recurses to the root and joins local names, so a root a with child b yields "/a/b"; no
    /// positions are added, so same-named siblings produce the same path.
    /// </summary>
    public string GetPath()
    {
      string path;

      path = "";
      
      if(parent != null)
      {
        path = parent.GetPath();
      }
      
      string result;
      result = path + "/" + this.GetLocalName();
      
      return result;
    }
    
    public XmlNode GetParent()
    {
      XmlNode result; result = parent;
      return result;
    }
  
    public void SetParent(XmlNode node)
    {
      parent = node;
    }
  
    public int GetChildCount()
    {
      int result; result = childCount;
      return result;
    }
  
    /// <summary>
    /// Builds a new list on each call by walking the sibling chain from firstChild, in document
    /// order.
    /// </summary>
    public ObjectList GetChildren()
    {
      ObjectList children;
      
      children = new ObjectList(childCount);

      {
        XmlNode child;

        child = firstChild;

        while(child != null)
        {
          children.Add(child);
          child = child.nextSibling;
        }
      }

      ObjectList result;

      result = children;

      return result;
    }

    /// <summary>
    /// Scans this node's declarations in order and returns the value of the first one whose prefix
    /// or value equals the argument; if none matches, it asks the parent, and the root returns ""
    /// when nothing matches. Example: a parent declaring ("urn:x", "p") makes a child's lookup of
    /// "p" return "urn:x".
    /// </summary>
    public string LookupNamespaceUri(string prefix)
    {
      int index;

      index = 0;

      while(index < Namespaces.GetCount())
      {
        XmlNamespaceDeclaration2 declaration;
        
        declaration = (XmlNamespaceDeclaration2)Namespaces.GetItem(index);

        if(declaration.GetPrefix().Equals(prefix) ||
           declaration.GetValue().Equals(prefix))
        {
          return declaration.GetValue();
        }
        
        index++;
      }
      
      string result;
      result = (parent != null ? parent.LookupNamespaceUri(prefix) : "");
      
      return result;
    }

    /// <summary>
    /// "." yields this node and ".." its parent. Any other name has its optional bracket predicate
    /// split off, its prefix turned into a URI, and is then matched against children, or against
    /// this node when self is true. If step.uZ() is true and a node was found, the search repeats
    /// from that node with self false.
    /// </summary>
    public XmlNode SelectNode(LocationStep step, bool self)
    {
      XmlNode node;

      string name;
      
      name = step.Nq();

      node = null;

      if(name.Equals("."))
      {
        node = this;
      }
      else
      {
        if(name.Equals(".."))
        {
          node = parent;
        }
        else
        {
          int start;
          int end; 
          string predicate;
          
          start = 0;
          end = 0;
          predicate = "";

          // The step text is split at the first '[' and the next ']' after it: the part inside
          // becomes the predicate, the part before becomes the name.
          if((start = name.IndexOf("[")) > -1)
          {
            end = name.IndexOf("]", start);

            predicate = StringUtil.L(name, start + 1, end).Trim();
            name = StringUtil.L(name, 0, start).Trim();
          }

          // A prefix is replaced by its URI plus a trailing slash, so "p:item" with p bound to
          // "urn:x" becomes "urn:x/item" before matching; an unbound prefix makes the whole
          // selection null.
          if((start = name.IndexOf(":")) != -1)
          {
            string uri;
            
            uri = LookupNamespaceUri(StringUtil.L(name, 0, start).Trim());

            if(uri.Length == 0)
            {
              return null;
            }

            if(!uri.EndsWith("/"))
            {
              uri += "/";
            }
     
            name = uri + StringUtil.uS(name, start+1).Trim();
          }

          // In self mode the node itself must match the name; an empty name always passes.
          if(name.Length > 0 && self && MatchesName(name)==false)
          {
            return null;
          }

          // With no children the predicate is skipped and the plain branch below runs instead,
          // which finds nothing unless self is true.
          if(predicate.Length > 0 && firstChild!=null)
          {
            if(IsNumeric(predicate))
            {
              // A numeric predicate is a 1-based position among the children that match the name,
              // but the bounds check uses the total childCount. With children a, b, a and [2], the
              // walk counts the first a, passes b and stops at the third child; too few matches
              // leave node null. In self mode only [1] is accepted.
              start = ParseNumber(predicate);

              if(start<1 || start > this.childCount)
              {
                return null;
              }

              if(!self)
              {
                node = firstChild;
                
                while(node != null)
                {
                  if(node.MatchesName(name))
                  {
                    start--;
                  }

                  if(start == 0)
                  {
                    break;
                  }

                  node = node.nextSibling;
                }
              }
              else
              {
                if(start != 1)
                {
                  return null;
                }
              }
            }
            else
            {
              // Handles [@name='v'] and [@name]; an '=' counts only from index 2 on, so the
              // attribute name is non-empty. Runs of the closing quote character are skipped at
              // both ends, so @id="7" gives name id and value 7; without '=' the value stays "",
              // so HasAttribute then requires an empty value.
              if(predicate.StartsWith("@")==true)
              {
                string attributeName, attributeValue;

                attributeName = "";
                attributeValue = "";

                if((start = predicate.IndexOf("=", 1)) > 1)
                {
                  attributeName = StringUtil.L(predicate, 1, start).Trim();
                  ++start;
                  
                  end = predicate.Length - 1;
                  char quote;

                  if((quote = predicate[end])=='"' || quote == '\'')
                  {
                    while(predicate[start] == quote)
                      ++start;
                  }

                  if((quote = predicate[end])=='"' || quote=='\'')
                  {
                    while(predicate[end] == quote)
                      --end;
                  }

                  attributeValue = StringUtil.L(predicate, start, end+1).Trim();
                }
                else
                {
                  attributeName = StringUtil.uS(predicate, 1).Trim();
                }

                if(!self)
                {
                  node = firstChild;

                  while(node != null)
                  {
                    if(node.MatchesName(name) && node.HasAttribute(attributeName, attributeValue))
                    {
                      break;
                    }
                    
                    node = node.nextSibling;
                  }
                }
                else
                {
                  if(HasAttribute(attributeName, attributeValue) == false)
                  {
                    return null;
                  }
                }
              }
              else
              {
                // Walks backward from lastChild over children that match the name; last() takes
                // the first match and last()-1 skips one. "last()-" leaves an empty offset, which
                // IsNumeric accepts and ParseNumber turns into 0, so it acts like last(). Any
                // other predicate yields null.
                if(predicate.StartsWith("last()"))
                {
                  end = 0;
  
                  if((start = predicate.IndexOf("-")) > -1)
                  {
                    string offset;

                    offset = StringUtil.uS(predicate, start+1).Trim();
                    
                    if(IsNumeric(offset))
                    {
                      end = ParseNumber(offset);
                    }
                    else
                    {
                      return null;
                    }
                  }

                  node = this.lastChild;
                  
                  while(node != null)
                  {
                    if(node.MatchesName(name))
                    {
                      if(end == 0)
                      {
                        break;
                      }

                      end--;
                    }

                    node = node.previousSibling;
                  }
                }
                else
                {
                  return null;
                }
              }
            }
          }
          else
          {
            // Without a predicate, the first child in document order that matches the name is
            // taken.
            if(!self)
            {
              node = firstChild;
              
              while(node != null)
              {
                if(node.MatchesName(name))
                {
                  break;
                }

                node = node.nextSibling;

              }
              
            }
          }
        }
      }

      // In self mode the result is always this node when no earlier return fired, whichever branch
      // ran, including ".." and positional predicates.
      if(self)
      {
        node = this;
      }
          
      if(step.uZ() && node != null)
      {
        return node.SelectNode(step, false);
      }

      return node;
    }

    /// <summary>
    /// An empty name or "*" matches any node; other names are checked by the node's NodeName.
    /// </summary>
    public bool MatchesName(string name)
    {
      bool result;

      if(name.Length == 0 || name.Equals("*"))
      {
        result = true;
      }
      else
      {
        result = nodeName.uL(name);
      }

      return result;
    }

    /// <summary>
    /// Returns true only if every character is a digit, and therefore also for an empty string.
    /// </summary>
    private static bool IsNumeric(string text)
    {
      int index;
      index = 0;
        
      while(index < text.Length)
      {
        if(char.IsDigit(text[index]) == false)
        {
          return false;
        }
          
        ++index;
      }

      return true;
    }

    /// <summary>
    /// Accumulates decimal digits left to right: "12" gives 0*10+1 = 1, then 1*10+2 = 12. Callers
    /// run IsNumeric first, so each character is a digit.
    /// </summary>
    private static int ParseNumber(string text)
    {
      int result;
      {
        int value;
        int index;

        value = 0;
        index = 0;

        while(index < text.Length)
        {
          value = value * 10 + (text[index] - '0');
          ++index;
        }
        
        result = value;
      }

      return result;
    }

    /// <summary>
    /// A name such as "p:a" is split at its first colon: the prefix must then equal the attribute's
    /// prefix exactly, while an unprefixed name accepts any prefix. Local name and value are both
    /// compared with ordinal string equality.
    /// </summary>
    public bool HasAttribute(string name, string value)
    {
      string prefix = "";
      
      int colon;
      colon = name.IndexOf(":");

      if(colon >= 0)
      {
        prefix = StringUtil.L(name, 0, colon);
        name = StringUtil.uS(name, colon+1);
      }
      
      int index;
      index = 0;

      while(index < this.Attributes.GetCount())
      {
        XmlAttribute attribute;
        attribute = (XmlAttribute)this.Attributes.GetAt(index);
        
        if(prefix.Length == 0 || attribute.GetPrefix().Equals(prefix))
        {
          if(attribute.GetLocalName().Equals(name) && attribute.GetValue().Equals(value))
          {
            return true;
          }
        }
        
        ++index;
      }
      
      return false;
    }

    /// <summary>
    /// The parent is set before linking, and it stays set even when InsertAfter declines a node
    /// listed in PendingRemovals.
    /// </summary>
    public void AppendChild(XmlNode node)
    {
      node.parent = this;
      InsertAfter(lastChild, node);
    }

    /// <summary>
    /// childCount is raised before linking. If the list is empty or previous is null, the node
    /// becomes the new first child. Otherwise it is placed after previous, and lastChild moves only
    /// when previous had no next sibling.
    /// </summary>
    private void InsertAfter(XmlNode previous, XmlNode node)
    {
      if(PendingRemovals.IndexOf(node) != -1)
      {
        return;
      }
      
      ++childCount;
      
      if(firstChild == null || lastChild==null || previous == null)
      {
        InsertFirst(node);
      }
      else
      {
        XmlNode next;
        
        next = previous.nextSibling;
        
        previous.nextSibling = node;
        
        node.previousSibling = previous;
        node.nextSibling = next;
        
        if(next == null)
        {
          lastChild = node;
        }
      }
    }
    
    /// <summary>
    /// On an empty list the node becomes both first and last with cleared sibling links; otherwise
    /// it is put in front and lastChild is unchanged.
    /// </summary>
    private void InsertFirst(XmlNode node)
    {
      XmlNode first;

      first = firstChild;

      if(first == null)
      {
        firstChild = node;
        lastChild = node;

        node.nextSibling = null;
        node.previousSibling = null;
      }
      else
      {
        node.nextSibling = firstChild;
        firstChild.previousSibling = node;
        
        firstChild = node;
      }
    }
    
    /// <summary>
    /// Ignored unless the node's parent field refers to this node. If it does but the node is not
    /// in the sibling chain, the node is added to PendingRemovals and InsertAfter will later refuse
    /// it. Otherwise the node is unlinked, firstChild or lastChild are repaired at the ends, and
    /// the removed node keeps its own parent and sibling fields.
    /// </summary>
    public void RemoveChild(XmlNode node)
    {
      XmlNode previous, next;

      if(!ReferenceEquals(node.parent, this))
      {
        return;
      }

      if(!ContainsChild(node))
      {
        PendingRemovals.Add(node);
        return;
      }

      childCount--;

      previous = node.previousSibling;
      next = node.nextSibling;
      
      if(previous == null)
      {
        firstChild = next;
      }
      else
      {
        previous.nextSibling = next;
      }
      
      if(next == null)
      {
        lastChild = previous;
      }
      else
      {
        next.previousSibling = previous;
      }
    }

    /// <summary>
    /// Shallow copy: the clone shares parent, sibling and child links, the NodeName, and the
    /// Attributes, Namespaces, PendingRemovals and TextBuffer objects with the original.
    /// </summary>
    public override object Clone()
    {
      object result;
      result = MemberwiseClone();

      return result;
    }
  }

  /// <summary>
  /// Pairs a namespace value with its prefix; note that the constructor takes the value first and
  /// the prefix second.
  /// </summary>
  internal sealed class XmlNamespaceDeclaration2 : CloneableBase
  {
    private string value;
    private string prefix;
  
    public XmlNamespaceDeclaration2() : this("", "")
    {
    }
  
    public XmlNamespaceDeclaration2(string value, string prefix)
    {
      this.value = value;
      this.prefix = prefix;
    }
  
    public string GetValue()
    {
      string result; result = value;
      return result;
    }
  
    public string GetPrefix()
    {
      string result; result = prefix;
      return result;
    }
  
    /// <summary>
    /// Both string branches reduce to comparing the text with the stored value, because the same
    /// prefix and colon are prepended to each side; "a:b" matches only when the value is "a:b".
    /// </summary>
    public override bool Equals(object obj)
    {
      if(obj is string)
      {
        string text;
        text = (string)obj;

        if(text.IndexOf(":") > 0)
        {
          return ((this.prefix + ":" + text).Equals(this.prefix + ":" + this.value));
        }
        else
        {
          return text.Equals(this.value);
        }
      }
    
      return base.Equals(obj);
    }
  
    public override int GetHashCode()
    {
      int result;
      result = base.GetHashCode();
      
      return result;
    }
  
    /// <summary>
    /// Passes "xmlns" to the builder, then ":" plus the prefix unless the prefix is "xmlns", then
    /// the value in double quotes, in that order.
    /// </summary>
    public override string ToString()
    {
      TextBuilder builder;
  
      builder = new TextBuilder();
        
      builder.uk("xmlns");
  
      if(prefix.Equals("xmlns") == false)
      {
        builder.uk(":"+this.prefix);
      }
  
      builder.uk("=\""+this.value+"\"");
  
      string result;
      result = builder.Nq();
  
      return result;
    }
  
    /// <summary>
    /// Shallow copy; both fields are strings, so the clone and the original hold the same string
    /// objects.
    /// </summary>
    public override object Clone()
    {
      object result;
      result = MemberwiseClone();
  
      return result;
    }
  }
}
