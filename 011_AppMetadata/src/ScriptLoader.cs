/*
 * Lists the *.rsb files in a directory when constructed, and LoadScripts parses each of them into
 * a ScriptBundle. Connector properties fill the bundle's ExportOptions fields by key prefix, the
 * file name and full path are recorded, and each child block becomes an operation named by its own
 * operation. A file whose parse root is not a ConnectorBlock yields no bundle, and a file that
 * throws is logged, if there is a logger, and skipped, so the result can be shorter than the file
 * list.
 */
namespace App.Metadata;

using System;

internal sealed class ScriptLoader
{
    /// <summary>
    /// Optional; when null, load failures are dropped without a trace.
    /// </summary>
    TimeUtil
        logger = null;

    string
        scriptDirectory = null;

    ObjectList
        scriptFiles = new ObjectList();

    internal ScriptLoader(string directory)
    {
        scriptDirectory = directory;
        // The file list is taken once here, so files added later are seen only by a new loader.
        scriptFiles = WebUtils.GetMatchingNames(directory, "*.rsb");
    }

    internal ScriptLoader(string directory, TimeUtil log)
        : this(directory)
    {
        this.logger = log;
    }

    internal ObjectList LoadScripts()
    {
        ObjectList
        result = new ObjectList();

        for (int
                i = 0;

                i < scriptFiles.GetCount();

                i++)
        {
            try
            {
                ScriptBundle
                bundle = new ScriptBundle();

                string
                path = WebUtils.MapPath(scriptDirectory, (string)scriptFiles.GetAt(i));
                FileEntry2
                file = new FileEntry2(path);

                ScriptParser
                parser = new ScriptParser(path);
                parser.ash = false;
                parser.uG();

                if (parser.ase is ConnectorBlock)
                {
                    ConnectorBlock
                    connector = (ConnectorBlock)parser.ase;
                    ObjectEnumerator
                    keys = connector.properties.uZ();

                    while (keys.HasNext())
                    {
                        // The lower-cased key is also the one used to read the value back from
                        // properties.
                        string
                        key = ((string)keys.NextItem()).ToLower();
                        string
                        value = (string)connector.properties.uk(key);

                        // Checked in order and first match wins; fields are filled as title to
                        // description, desc* to header, ver* to remarks, prod* to label, conf* to
                        // suffix, comp* to prefix, copy* to separator, keyword* to caption and
                        // url* to notes. For example, "Version" matches ver, and unmatched keys
                        // are ignored.
                        if (key.Equals("title"))
                        {
                            bundle.Metadata.description = value;
                        }
                        else if (key.StartsWith("desc"))
                        {
                            bundle.Metadata.header = value;
                        }
                        else if (key.StartsWith("ver"))
                        {
                            bundle.Metadata.remarks = value;
                        }
                        else if (key.StartsWith("prod"))
                        {
                            bundle.Metadata.label = value;
                        }
                        else if (key.StartsWith("conf"))
                        {
                            bundle.Metadata.suffix = value;
                        }
                        else if (key.StartsWith("comp"))
                        {
                            bundle.Metadata.prefix = value;
                        }
                        else if (key.StartsWith("copy"))
                        {
                            bundle.Metadata.separator = value;
                        }
                        else if (key.StartsWith("keyword"))
                        {
                            bundle.Metadata.caption = value;
                        }
                        else if (key.StartsWith("url"))
                        {
                            bundle.Metadata.notes = value;
                        }
                    }

                    // template holds the bare file name and footer the full mapped path.
                    bundle.Metadata.template = file.GetFileName();
                    bundle.Metadata.footer = path;

                    for (int
                            j = 0;

                            j < parser.ase.children.GetCount();

                            j++)
                    {
                        ScriptBlock
                        block = (ScriptBlock)parser.ase.children.GetAt(j);
                        // Each block's OperationName is set to its bare operation name, without
                        // the prefix RssScriptOperation adds.
                        block.GetInfo().OperationName = block.operation;
                        bundle.Operations.Add((object)block);
                    }

                    result.Add((object)bundle);
                }
            }
            catch (System.Exception ex)
            {
                // One failing file does not stop the loop; the rest are still loaded.
                if (this.logger != null)
                {
                    this.logger.uY("script_connector_failed_to_load", ex);
                }
            }
        }

        return result;
    }
}
