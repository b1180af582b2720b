using System;

using MelmeTro;

namespace FormulaEngine
{
    /// <summary>
    /// Provides a binding and instantiation mechanism for formatters and operations.
    /// We're using a custom instantiation model so we can retrieve the right formatter
    /// that inherits from an interface. 
    /// </summary>
    internal sealed class ComponentLoader
    {
        private const int OperationType = 1;
        private const int FormatterType = 2;
        private const int ItemFormatterType = 3;
        private const int FeedFormatterType = 4;

        /// <summary>
        /// Loads the operation registered under the given name.
        /// </summary>
        /// <param name="operationName">The operation name.</param>
        public RSBOperation LoadOperation(string operationName, FeedContext context)
        {
            object o = Bind(operationName, OperationType, context);
            if (o == null)
                throw new RSBException("rsb:load_operation", "The operation '" + operationName + "' could not be found.");

            RSBOperation op = (RSBOperation)o;
            return op;
        }

        public RSBFormatter LoadFormatter(string formatter, FeedContext context)
        {
            object o = Bind(formatter, FormatterType, context);
            if (o == null)
                throw new RSBException("rsb:load_formatter", "The formatter '" + formatter + "' could not be found.");

            RSBFormatter op = (RSBFormatter)o;
            return op;
        }

        public RSBItemFormatter LoadItemFormatter(string formatter, FeedContext context)
        {
            object o = Bind(formatter, ItemFormatterType, context);
            if (o == null)
                throw new RSBException("rsb:load_formatter", "The formatter '" + formatter + "' could not be found.");

            RSBItemFormatter op = (RSBItemFormatter)o;
            return op;
        }

        public GalveMexFormatter LoadFeedFormatter(string formatter, FeedContext context)
        {
            object o = Bind(formatter, FeedFormatterType, context);
            if (o == null)
                throw new RSBException("rsb:load_formatter", "The formatter '" + formatter + "' could not be found.");

            GalveMexFormatter op = (GalveMexFormatter)o;
            return op;
        }
                
        /// <summary>
        /// Operations try only steps 1 to 3. Plain formatters go on to steps 4 to 6. Item and feed
        /// formatters also try steps 7 to 9. Returns null when every step fails, and the public
        /// loaders turn that into an RSBException.
        /// </summary>
        private object Bind(string formatter, int formatType, FeedContext context)
        {
            ResolvedReference fd = null;

            object f = null;
            IResourceResolver monitor = context.GetCache();

            // 1: Get from Formatter Bridge.
            string d = RequestHelpers.ToOpsName(formatter);
            // When the name has no mapped form, the raw name is used for every later lookup.
            if (d == null) d = formatter;

            fd = monitor.GetFormatter(d, formatType);
            f = Activate(fd, formatType);
            if (f != null)
                return f;

            // 2: Get from the main BRIDGE package.
            fd = monitor.GetFormatter("MelmeTro." + d, formatType);
            f = Activate(fd, formatType);
            if (f != null)
                return f;

            // 3: Try the resolved name once more.
            fd = monitor.GetFormatter(d, formatType);
            f = Activate(fd, formatType);
            if (f != null)
                return f;

            // Continue only for formatter, itemformatter, and feedformatter.
            if (formatType != FormatterType && formatType != ItemFormatterType && formatType != FeedFormatterType)
                return null;

            // 4: Get from the main Formatter package (plugin support)
            fd = monitor.GetFormatter("MelmeTro.Formatters." + d , formatType);
            f = Activate(fd, formatType);
            if (f != null)
                return f;

            // 5: Get from the main Formatter package (plugin support) - mixed case to lower case
            fd = monitor.GetFormatter("MelmeTro.Formatters." + d.ToLowerInvariant(), formatType);
            f = Activate(fd, formatType);
            if (f != null)
                return f;

            // 6: Get from the main Formatter package (plugin support) - original name in lower case
            fd = monitor.GetFormatter("MelmeTro.Formatters." + formatter.ToLowerInvariant(), formatType);
            f = Activate(fd, formatType);
            if (f != null)
                return f;

            if (formatType != ItemFormatterType && formatType != FeedFormatterType)
                return null;

            // 7: Get from the main Formatter OR FeedItemFormatter package (plugin support)
            fd = monitor.GetFormatter("MelmeTro."+ (formatType == ItemFormatterType ? "Item" : "Feed") + "Formatters." + d, formatType);
            f = Activate(fd, formatType);
            if (f != null)
                return f;

            // 8: Get from the main Formatter package (plugin support) - mixed case to lower case
            fd = monitor.GetFormatter("MelmeTro." + (formatType == ItemFormatterType ? "Item" : "Feed") + "Formatters." + d.ToLowerInvariant(), formatType);
            f = Activate(fd, formatType);
            if (f != null)
                return f;

            // 9: Get from the main Formatter package (plugin support) - original name in lower case
            fd = monitor.GetFormatter("MelmeTro." + (formatType == ItemFormatterType ? "Item" : "Feed") + "Formatters." + formatter.ToLowerInvariant(), formatType);
            f = Activate(fd, formatType);
            if (f != null)
                return f;

            return null;
        }

        /// <summary>
        /// Builds a candidate from the resolved reference and keeps it only if its kind matches the
        /// request. A mismatched instance is discarded, and the search continues.
        /// </summary>
        private object Activate(ResolvedReference fd, int formatType)
        {
            // ok let's see if we can activate this guy.
            if (fd == null) return null;

            // activate the formatter here.
            object o = null;

            // A resolved type needs a public parameterless constructor. Otherwise a script file
            // path and name are wrapped as a ScriptOperation.
            if (fd.ResolvedType != null)
                o = System.Activator.CreateInstance(fd.ResolvedType);
            else
                if (fd.ResolvedPath != null && fd.ResolvedName != null)
                    o = new ScriptOperation(fd.ResolvedPath, fd.ResolvedName);

            // formatter type must equal the desired formatter type... (aka an operator that implements a formatter is has conflicting types).
            if (o != null && GetFormatType(o) == formatType)
                return o;
            else
                return null;
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins. An object that implements both
        /// an operation and a formatter counts only as an operation, so it is never returned as a
        /// formatter.
        /// </summary>
        private int GetFormatType(object o)
        {
            if (o is MelmeTro.RSBOperation) return OperationType;
            if (o is MelmeTro.RSBFormatter) return FormatterType;
            if (o is MelmeTro.GalveMexFormatter) return FeedFormatterType;
            if (o is MelmeTro.RSBItemFormatter) return ItemFormatterType;
            
            // -1 never equals a requested kind, so unrecognised objects are always rejected.
            return -1;
        }
    }
}
