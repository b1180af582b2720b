/*
 * Resolves, parses and runs a script file named by an include tag. The constructor reads the tag's
 * attributes to get the file name and the resolvelocal flag. Process later evaluates the file name
 * against the session, loads the script through LoadProcessor and runs the processor on the parsed
 * root. Parsed scripts are cached by their unresolved path, and their roots are attached under
 * this node. An int array passed in through SetIncludeCounts is handed to every parser, and its
 * first element is checked against a limit of 200.
 */
using MelmeTro;
using System.Collections.Specialized;
using System.Web;

namespace shared30l {
  /// <summary>
  /// Processor for the "rsb:include" tag: reads the referenced script file, parses it and runs the result.
  /// </summary>
  internal sealed class IncludeNode : IProcessor {
    private const int MaxIncludes = 200;
    private XPathNode node;
    private FormatString fileName;
    /// <summary>
    /// Keyed by the path as given, before resolution, so a repeated path reuses the parser whose
    /// root is already appended under the node.
    /// </summary>
    private AttributeMap parsedFiles = new AttributeMap();
    private int[] includeCounts = null;
    private bool deferred = false;
    private bool resolveLocal = false;
    public IncludeNode(XPathNode node) {
      // Set before the attributes are read, so the constructor never loads the file and loading is
      // left to Process.
      deferred = true;
      this.node = node;
      AttributeEnumerator attributes = this.node.Attributes.Enumerate();
      while (attributes.MoveNext()) {
        PrefixedEntry attribute = (PrefixedEntry)attributes.GetCurrent();
        string name = attribute.GetName();
        string value = attribute.GetValue();
        // An attribute whose transformed name begins with "file" or "document" names the script;
        // any other attribute is checked against resolvelocal below.
        bool isOther = !HmacHelper.StartsWithPrefix(EncodedSettingsSequence.TransformText(name, 391, 499), "file", 314, 311) && !HmacHelper.StartsWithPrefix(EncodedSettingsSequence.TransformText(name, 130, 246), "document", 250, 247);
        if (!isOther) {
          fileName = new FormatString(value, this.node);
          bool later = fileName.HasFormatter() || deferred;
          if (!later) {
            LoadProcessor(null, value);
          }
        }
        else {
          // A name beginning with "resolvelocal" is accepted, and the flag is set only when its
          // transformed value equals "true"; any other name throws.
          bool unknown = !HmacHelper.StartsWithPrefix(name, "resolvelocal", 1001, 996);
          if (!unknown) {
            bool notTrue = !StringChecks.AreEqual(EncodedSettingsSequence.TransformText(value, 485, 401), "true", 919, 1012);
            if (!notTrue) {
              resolveLocal = true;
            }
          }
          else {
            throw new RssScriptException("rsb:include", "Unknown attribute " + name + ".", this.node);
          }
        }
      }
    }
    /// <summary>
    /// Runs the included script in the given <paramref name="session"/>.
    /// </summary>
    public void Process(QuerySession session) {
      session.InvokeErrorHandler();
      session.SetDepth(node.Depth);
      IProcessor processor;
      StringList children;
      AttributeEnumerator enumerator;
      XPathNode child;
      // Since the constructor sets deferred, this is false, and the file name is evaluated per
      // session and loaded on each call.
      bool runChildren = fileName != null && !fileName.HasFormatter() && !deferred;
      if (!runChildren) {
        processor = fileName == null ? null : LoadProcessor(session, fileName.EvaluateAtRuntime(session));
        if (processor != null) {
          processor.Process(session);
        }
      }
      else {
        children = node.ToList();
        enumerator = children.Enumerate();
        while (enumerator.MoveNext()) {
          child = (XPathNode)enumerator.GetCurrent();
          processor = (IProcessor)child.Tag;
          if (processor != null) {
            processor.Process(session);
          }
        }
      }
    }
    public void SetIncludeCounts(int[] counts) {
      includeCounts = counts;
      // The array is shared with each parser as its Counter, so element 0 holds the running total;
      // for example, 201 throws.
      bool withinLimit = includeCounts[0] <= MaxIncludes;
      if (!withinLimit) {
        throw new RssScriptException("rsb:include", AsyncResult.ConcatValues("No more than ", (object)MaxIncludes, " files may be included.", 270, 293), node);
      }
    }
    private IProcessor LoadProcessor(QuerySession session, string path) {
      string key, baseDir;
      ScriptParser parser;
      string file, directory;
      NameValuePair resource;
      try {
        key = path;
        bool cached = MelmeTro.TimerOps.Start.HasKey(parsedFiles, key, 547, 537);
        if (cached) {
          return (IProcessor)((ScriptParser)parsedFiles.Lookup((object)key)).Root.Tag;
        }
        // A null or empty path skips loading, and the method returns null.
        bool empty = path == null || StringChecks.AreEqual(path, "", 641, 738);
        if (!empty) {
          baseDir = node.Context.BasePath;
          parser = null;
          // A path containing "~" is resolved by ResolveFilePath; otherwise it is resolved against
          // the context's base path when one exists.
          if (IndexFinder.IndexOf(path, "~", 385, 464) != -1) {
            path = WebUtils.ResolveFilePath(session, path);
          }
          else if (baseDir != null) {
            path = WebUtils.ResolvePath(session, baseDir, path);
          }
          file = path;
          directory = WebUtils.NormalizeUrl(path);
          // The file name and directory the parser uses come from FindResource, which replaces the
          // NormalizeUrl result.
          resource = WebUtils.FindResource(session, path);
          directory = resource.Value;
          file = resource.Name;
          // With resolvelocal set, the script is parsed against the including script's base path
          // instead of the directory of the found resource.
          if (resolveLocal) {
            directory = baseDir;
          }
          parser = new ScriptParser(file, directory);
          parser.Counter = includeCounts;
          parser.ParseScript();
          // Attaching the root makes the included tree a child of this node, and the root's Tag is
          // the processor that is returned.
          node.AppendChild(parser.Root);
          parser.Root.SetParent(node);
          if (parser != null) {
            parsedFiles.Store(key, parser);
            return (IProcessor)parser.Root.Tag;
          }
        }
      }
      catch (System.Exception ex) {
        // Any failure while resolving, reading or parsing is reported as an include error naming
        // the path.
        throw new RssScriptException("rsb:include", MelmeTro.FileOps.Read.ConcatStrings("Could not include file ", path, ". ", ServiceException.DescribeException(ex), 787, 790), node);
      }
      return null;
    }
    public string GetProcessName() {
      string name = "";
      return name;
    }
    internal static NameValueCollection GetQueryString(HttpRequest request, int first, int second) {
      // The empty loop ends only when second XOR first equals 103.
      while ((second ^ first) != 103) {
      }
      return request.QueryString;
    }
  }
}
