/*
 * Removes every connection entry whose Provider value equals a given GUID from the
 * DefaultView.SEView files under the ApplicationData folder. RemoveConnection parses the GUID and
 * hands its lowercase text to RemoveDataSource once for each file found in four versioned
 * ServerExplorer folders. RemoveDataSource finds the data connections NodeSite through
 * GetDataConnectionsNode and walks its list of items. For each item it uses ConnectionNodeInfo to
 * follow the '#id' href links, then deletes the linked nodes and the item and lowers the count
 * stored in arrayType. Every link is resolved through GetNodeById against the whole document, so a
 * node must still be attached when it is first looked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;

namespace RemoveConnection
{
  public class ConnectionStringHelper
  {
    public static void RemoveConnection(string guidString)
    {
      // An unparsable string prints a message and ends the command; a parsed GUID, even one given
      // in braces or upper case, is turned by ToString below into the lowercase hyphenated form.
      Guid id;
      try
      {
        id = new Guid(guidString);
      }
      catch (Exception)
      {
        Console.WriteLine("Invaild GUID.");
        return;
      }

      //Get all DefaultView.SEView file.
      List<string> files = GetAllServerExplorerViewFiles();

      //Remove connection string from any file in files list.
      foreach (string file in files)
      {
        RemoveDataSource(file, id.ToString());
      }
    }

    private static List<string> GetAllServerExplorerViewFiles()
    {
      List<string> files = new List<string>();
      // Only files that exist are returned, in the fixed order 8.0, 9.0, 10.0, 11.0; an empty list
      // makes RemoveConnection do nothing.
      string allUsersRootDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
      string result = string.Empty;

      result = allUsersRootDirectory + "\\Microsoft\\VisualStudio\\8.0\\ServerExplorer\\DefaultView.SEView";
      if (File.Exists(result))
      {
        files.Add(result);
      }

      result = allUsersRootDirectory + "\\Microsoft\\VisualStudio\\9.0\\ServerExplorer\\DefaultView.SEView";
      if (File.Exists(result))
      {
        files.Add(result);
      }

      result = allUsersRootDirectory + "\\Microsoft\\VisualStudio\\10.0\\ServerExplorer\\DefaultView.SEView";
      if (File.Exists(result))
      {
        files.Add(result);
      }

      result = allUsersRootDirectory + "\\Microsoft\\VisualStudio\\11.0\\ServerExplorer\\DefaultView.SEView";
      if (File.Exists(result))
      {
        files.Add(result);
      }

      return files;
    }

    private static void RemoveDataSource(string path, string id)
    {
      XmlDocument doc = new XmlDocument();
      doc.XmlResolver = null;
      try
      {
        doc.Load(path);
        // Any failure in this chain, including a missing data connections node or an unreadable
        // file, goes to the catch below, which prints it and leaves the file unsaved.
        XmlNode root = GetDataConnectionsNode(doc);

        //Find connection node and delete
        bool isFind = false;
        foreach (XmlNode entry in root.ChildNodes)
        {
          // Each Children element of the NodeSite points through href to the Array that holds one
          // item per connection.
          if (entry.LocalName.Equals("Children"))
          {
            XmlAttribute href = entry.Attributes["href"];
            if (href == null)
              continue;

            int itemIndex = 0;
            XmlNode array = GetNodeById(doc, "Array", href.Value);
            // Iterates backwards so removing ChildNodes[i] does not shift the indexes still to be
            // visited.
            for (int i = array.ChildNodes.Count - 1; i >= 0; i--)
            {
              if (array.ChildNodes[i].LocalName.Equals("item"))
              {
                XmlAttribute refId = array.ChildNodes[i].Attributes["href"];
                if (refId == null)
                  continue;

                ConnectionNodeInfo target = new ConnectionNodeInfo(doc, refId.Value);
                // The Provider text is lowercased before comparing, so it matches only when stored
                // in the same hyphenated form that Guid.ToString produces; an entry without a
                // Provider yields an empty string and never matches.
                if (target.GetProviderId().ToLower().Equals(id))
                {
                  // The item's linked nodes are removed before the item itself; itemIndex counts
                  // removals in this array for the arrayType update.
                  target.RemoveNodes();
                  array.RemoveChild(array.ChildNodes[i]);
                  isFind = true;

                  itemIndex++;
                }
              }
            }

            //Update Array[@type]
            if (itemIndex != 0)
            {
              // arrayType holds the element count in brackets; e.g. a value ending in [5] with two
              // items removed becomes [3], and every bracketed number in the value is replaced
              // with that same result.
              XmlAttribute arrayType = null;
              foreach (XmlAttribute att in array.Attributes)
              {
                if (att.LocalName.Equals("arrayType"))
                {
                  arrayType = att;
                }
              }
              if (arrayType != null)
              {
                string attributeStr = arrayType.Value;
                Regex r = new Regex(@"(\[)([0-9]+)(\])");
                Match m = r.Match(attributeStr);
                Group g = m.Groups[2];
                int count = int.Parse(g.Value);

                arrayType.Value = r.Replace(attributeStr, "${1}" + (count - itemIndex).ToString() + "${3}");
              }
            }

          }
        }

        // The file is written back only when at least one connection was removed.
        if (isFind)
        {
          doc.Save(path);
        }

      }
      catch (Exception ex)
      {
        Console.WriteLine("Error in process: " + path + " file." +
          " Exception:" + ex.ToString());
      }
    }

    private static XmlNode GetDataConnectionsNode(XmlDocument doc)
    {
      // Requires exactly one RootNode element in any namespace, with exactly one child; otherwise
      // it returns null.
      XmlNodeList rootNodes = doc.GetElementsByTagName("RootNode", "*");
      if (rootNodes.Count != 1)
        return null;
      if (rootNodes[0].ChildNodes.Count != 1)
        return null;

      //Get data root
      XmlNode dataRootNode = rootNodes[0].ChildNodes[0];
      if (dataRootNode == null)
        return null;

      XmlAttribute item = dataRootNode.Attributes["href"];
      if (item == null)
        return null;

      XmlNode arrayNode = GetNodeById(doc, "Array", item.Value);
      if (arrayNode == null)
        return null;

      // Follows the RootNode child to an Array, then each item to its NodeSite, and returns the
      // first NodeSite whose Node child links to a DataConnectionsNode, or null if none does.
      foreach (XmlNode node in arrayNode.ChildNodes)
      {
        XmlAttribute href = node.Attributes["href"];
        if (href != null)
        {
          XmlNode nodeSite = GetNodeById(doc, "NodeSite", href.Value);
          foreach (XmlElement child in nodeSite.ChildNodes)
          {
            if (child.LocalName.Equals("Node"))
            {
              XmlAttribute attr = child.Attributes["href"];
              if (attr == null)
                continue;

              XmlNode dataConnectionsNode = GetNodeById(doc, "DataConnectionsNode", attr.Value);
              if (dataConnectionsNode != null)
              {
                return nodeSite;
              }
            }
          }
        }
      }

      return null;
    }

    private static XmlNode GetNodeById(XmlDocument doc, string nodeName, string refId)
    {
      // Only fragment references such as '#ref7' resolve: the '#' is stripped and the element is
      // matched by local-name and id, so namespace prefixes do not matter; any other reference
      // returns null.
      if (refId.StartsWith("#"))
      {
        refId = refId.Substring(1, refId.Length - 1);
        return doc.SelectSingleNode("//*[local-name()='" + nodeName + "' and @id='" + refId + "']");
      }

      return null;
    }

    /// <summary>
    /// Resolves one connection's nodes lazily from the href of its NodeSite and caches each node it
    /// finds; a null result is not cached, so that lookup repeats on the next access.
    /// </summary>
    class ConnectionNodeInfo
    {
      #region Properties
      public XmlNode RootNode
      {
        get
        {
          if (rootNode == null)
          {
            rootNode = GetNodeById(_doc, "NodeSite", _refNodeId);
          }

          return rootNode;
        }
      }

      /// <summary>
      /// Takes the DataViewNode linked from the NodeSite's Node children; when there are several
      /// Node children, the last one checked sets the value.
      /// </summary>
      public XmlNode InfoNode
      {
        get
        {
          if (infoNode == null && RootNode != null)
          {
            foreach (XmlNode node in RootNode.ChildNodes)
            {
              if (node.LocalName.Equals("Node"))
              {
                XmlAttribute attri = node.Attributes["href"];
                if (attri != null)
                {
                  infoNode = GetNodeById(_doc, "DataViewNode", attri.Value);
                }
              }
            }
          }

          return infoNode;
        }
      }

      public XmlNode ChildNode
      {
        get
        {
          if (childNode == null && RootNode != null)
          {
            foreach (XmlNode node in RootNode.ChildNodes)
            {
              if (node.LocalName.Equals("Children"))
              {
                XmlAttribute attri = node.Attributes["href"];
                if (attri != null)
                {
                  childNode = GetNodeById(_doc, "Array", attri.Value);
                }
              }
            }
          }

          return childNode;
        }
      }

      /// <summary>
      /// Depends on InfoNode: it is the Array linked from the data view node's
      /// ExplorerConnectionData child.
      /// </summary>
      public XmlNode ExplorerConnectionDataNode
      {
        get
        {
          if (explorerConnectionDataNode == null && InfoNode != null)
          {
            foreach (XmlNode node in InfoNode.ChildNodes)
            {
              if (node.LocalName.Equals("ExplorerConnectionData"))
              {
                XmlAttribute attri = node.Attributes["href"];
                if (attri != null)
                {
                  explorerConnectionDataNode = GetNodeById(_doc, "Array", attri.Value);
                }
              }
            }
          }

          return explorerConnectionDataNode;
        }
      }
      #endregion

      public ConnectionNodeInfo(XmlDocument doc, string refNodeId)
      {
        _doc = doc;
        _refNodeId = refNodeId;
      }

      /// <summary>
      /// Get connection file Provider Id by refNodeId
      /// </summary>
      public string GetProviderId()
      {
        // Returns the text of the first Provider child of the data view node, or an empty string
        // when either one is missing.
        if (InfoNode != null)
        {
          foreach (XmlNode node in InfoNode.ChildNodes)
          {
            if (node.LocalName.Equals("Provider"))
            {
              return node.InnerText;
            }
          }
        }

        return string.Empty;
      }

      /// <summary>
      /// Remove nodes
      /// </summary>
      public void RemoveNodes()
      {
        // Removal runs from the most dependent node up to RootNode, because each lookup queries
        // the document and a node reached through RootNode or InfoNode must be resolved while
        // those are still attached.
        if (ExplorerConnectionDataNode != null)
        {
          ExplorerConnectionDataNode.ParentNode.RemoveChild(ExplorerConnectionDataNode);
        }
        if (InfoNode != null)
        {
          InfoNode.ParentNode.RemoveChild(InfoNode);
        }
        if (ChildNode != null)
        {
          ChildNode.ParentNode.RemoveChild(ChildNode);
        }
        if (RootNode != null)
        {
          RootNode.ParentNode.RemoveChild(RootNode);
        }
      }

      //InfoNode is the data view node.
      private XmlNode rootNode;
      private XmlNode infoNode;
      private XmlNode childNode;
      private XmlNode explorerConnectionDataNode;

      /// <summary>
      /// _refNodeId keeps the leading '#' of the item's href; GetNodeById strips it on each lookup.
      /// </summary>
      private string _refNodeId;
      private XmlDocument _doc;
    }
  }
}
