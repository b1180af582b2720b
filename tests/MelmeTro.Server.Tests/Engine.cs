using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace MelmeTro.Server.Tests
{
    /// <summary>
    /// An operation run by name through the engine, as the console runs it: an app root in a temporary
    /// folder (the first engine of the process sets the host's, which later ones keep), the inputs set
    /// (a repeated name gives a list of values), the items handed to a callback and copied (each
    /// attribute's first value); an error comes as its RSBException (Call throws it, Run keeps it).
    /// </summary>
    internal static class Engine
    {
        internal sealed class Feed : RSBCallback
        {
            public readonly List<Dictionary<string, string>> Items = new List<Dictionary<string, string>>();
            public RSBException Error;

            public void FireItem(RSBItem item)
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                foreach (string name in item.ListAttrs()) values[name] = item.GetAttr(name);
                Items.Add(values);
            }
        }

        internal static List<Dictionary<string, string>> Call(string operation, params string[] inputs)
        {
            Feed feed = Run(operation, inputs);
            if (feed.Error != null) throw feed.Error;
            return feed.Items;
        }

        internal static Feed Run(string operation, params string[] inputs)
        {
            Hashtable args = new Hashtable();
            for (int i = 0; i < inputs.Length; i += 2)
            {
                List<string> values = args[inputs[i]] as List<string> ?? new List<string>();
                values.Add(inputs[i + 1]);
                args[inputs[i]] = values;
            }
            string dir = Path.Combine(Path.GetTempPath(), "engine-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                Feed feed = new Feed();
                using (RSBEngine engine = new RSBEngine(dir, Path.GetDirectoryName(typeof(Engine).Assembly.Location)))
                {
                    engine.SetResponseCallBack(feed);
                    engine.SetInput(args);
                    try { engine.Call(operation); }
                    catch (RSBException e) { feed.Error = e; }
                }
                return feed;
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
