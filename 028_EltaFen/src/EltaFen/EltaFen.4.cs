/*
 * Supplies ASP.NET controls and a loader that finds and instantiates pluggable types by name. A
 * control builder replaces nested asp:linkbutton tags with a link button that rewrites the href in
 * its rendered markup to a javascript: link. FormatterLoader takes a name and a numeric kind and
 * tries a series of candidate type names through the context's IScriptLoader. It creates an
 * instance for each type found and keeps it only when the instance's runtime type matches the
 * kind. Its getters raise RSBException when no type is found. The remaining static members are
 * thin typed wrappers over framework calls.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MelmeTro;

namespace EltaFen
{
    public class LinkButtonControlBuilder : ControlBuilder
    {
        /// <summary>
        /// The page parser calls this for each child tag. tagName goes through ToLowerText before
        /// it is compared with the lower-case literal "asp:linkbutton". A match yields
        /// JavaScriptLinkButton. Every other tag goes to the base builder with the converted name.
        /// </summary>
        public override Type GetChildControlType(string tagName, IDictionary attribs)
        {
            tagName = ObjectStack.ToLowerText<string>(tagName, 459, 502);
            Type type;
            if (LockHolder.AreEqual<string, string>(tagName, "asp:linkbutton", 'ǫ', 472))
            {
                type = typeof(JavaScriptLinkButton);
            }
            else
            {
                type = base.GetChildControlType(tagName, attribs);
            }
            return type;
        }

        /// <summary>
        /// Passes every argument unchanged to the CryptDecodeObject wrapper and returns its result.
        /// structInfoLength is by ref, so a length written back by the callee reaches the caller.
        /// </summary>
        internal static bool DecodeCertificate(int encodingType, int structType, byte[] encoded, int encodedLength, int flags, byte[] structInfo, ref int structInfoLength, short keyA, char keyB)
        {
            return nsoftware.Sys.Internal.Public.WinSSL.CryptDecodeObject(encodingType, structType, encoded, encodedLength, flags, structInfo, ref structInfoLength);
        }
    }

    /// <summary>
    /// The base LinkButton produces the markup, and this class edits it before it reaches the page.
    /// </summary>
    public class JavaScriptLinkButton : LinkButton
    {
        public override void RenderControl(HtmlTextWriter writer)
        {
            // The base control renders into this private buffer instead of the real writer, so its
            // markup can be edited as a string first.
            StringBuilder strBuild = new StringBuilder();
            StringWriter stringWrite = new StringWriter(strBuild);
            HtmlTextWriter htmlWrite = new HtmlTextWriter(stringWrite);
            base.RenderControl(htmlWrite);
            // The replacement attribute comes from the template href="javascript:{0}" and the
            // GetPostBackLink result. That call receives the owner page, the value h returns for
            // this control, and the JoinText of CommandName, "::" and CommandArgument.
            string toReplace = CacheWriteStream.FormatMessage<string, object>("href=\"javascript:{0}\"", Deflate64Inflater.GetPostBackLink<string, Page, Control>(DotStuffingStream.GetOwnerPage<Control>(this, 'ǹ', 493), ControlLookup.h<Control>(this, 'Ò', 184), AttributeEncoder.JoinText<string, string, string>(CommandName, "::", CommandArgument, 'Ȃ', 596), '\u0379', 894), 1013, 977);
            // Every double-quoted href in the buffered markup is replaced with the same attribute,
            // including any in child content. Single-quoted or unquoted hrefs do not match.
            // toReplace is a Regex replacement pattern, so any "$" sequence in it is read as a
            // substitution.
            string output = Regex.Replace(strBuild.ToString(), "href=\"[^\"]*\"", toReplace);
            // The target writer receives the markup once, after the rewrite.
            writer.Write(output);
        }

        internal static void SetFeedbackSize<T0>(T0 algorithm, int feedbackSize, short keyA, short keyB) where T0 : SymmetricAlgorithm
        {
            algorithm.FeedbackSize = feedbackSize;
        }

        /// <summary>
        /// SortedList keeps the returned key collection in sorted key order.
        /// </summary>
        internal static ICollection GetKeys<T0>(T0 list, char keyA, int keyB) where T0 : SortedList
        {
            return list.Keys;
        }

        /// <summary>
        /// Enum.GetUnderlyingType throws ArgumentException when enumType is not an enum. For an
        /// enum declared as ": byte" it returns typeof(byte).
        /// </summary>
        internal static Type GetUnderlyingEnumType<T0>(T0 enumType, int keyA, short keyB) where T0 : Type
        {
            return Enum.GetUnderlyingType(enumType);
        }
    }

    /// <summary>
    /// Registering this module subscribes to no HttpApplication events, and Dispose releases
    /// nothing.
    /// </summary>
    public class HttpHelperModule : IHttpModule
    {
        public void Dispose()
        {
        }

        public void Init(HttpApplication HttpApp)
        {
        }

        internal static void SetCredentials<T0, T1>(T1 request, T0 credentials, int keyA, char keyB) where T0 : ICredentials where T1 : WebRequest
        {
            request.Credentials = credentials;
        }

        internal static string DecodeBytes<T0>(T0 encoding, byte[] bytes, char keyA, char keyB) where T0 : Encoding
        {
            return encoding.GetString(bytes);
        }

        /// <summary>
        /// text is cast to string through object, so a T1 that is not a string throws
        /// InvalidCastException, while null makes TryParse return false. For example, "255" gives
        /// true and 255, and "256" overflows, giving false with result 0.
        /// </summary>
        internal static bool TryParseByte<T0, T1>(T1 text, NumberStyles styles, T0 provider, ref byte result, int keyA, short keyB) where T0 : IFormatProvider where T1 : class
        {
            return byte.TryParse((string)(object)text, styles, provider, out result);
        }

        internal static void SetTransaction<T0, T1>(T1 command, T0 transaction, int keyA, short keyB) where T0 : DbTransaction where T1 : DbCommand
        {
            command.Transaction = transaction;
        }
    }

    internal sealed class FormatterLoader
    {
        /// <summary>
        /// These kind codes go to the loader's lD call and are compared with GetKind's result.
        /// </summary>
        public const int OperationKind = 1;
        public const int FormatterKind = 2;
        public const int ItemFormatterKind = 3;
        public const int FeedFormatterKind = 4;
        public const int ScriptKind = 5;
        /// <summary>
        /// FindInstance's later attempts prepend these prefixes to a name. Each prefix ends with a
        /// dot, so the alias is appended as a type name.
        /// </summary>
        public const string FormattersPrefix = "MelmeTro.Formatters.";
        public const string FeedFormattersPrefix = "MelmeTro.FeedFormatters.";
        public const string ItemFormattersPrefix = "MelmeTro.ItemFormatters.";

        /// <summary>
        /// The three-argument constructor stores its name as label and its logger as child. The
        /// parameterless constructor leaves both at NameEntry's defaults.
        /// </summary>
        private AsnInteger.NameEntry entry = new AsnInteger.NameEntry();

        public FormatterLoader()
        {
        }

        public FormatterLoader(string name, bool enabled, Logger logger)
        {
            entry.label = name;
            entry.child = logger;
        }

        /// <summary>
        /// FindInstance returns only objects already checked to be of the requested kind, so this
        /// cast cannot fail. A null result becomes an RSBException whose code names the kind of
        /// load.
        /// </summary>
        public RSBOperation GetOperation(string name, BusContext context)
        {
            object instance = FindInstance(name, OperationKind, context);
            if (instance == null)
            {
                throw new RSBException("rsb:load_operation", AttributeEncoder.JoinText<string, string, string>("The operation '", name, "' could not be found.", 'ŕ', 259));
            }
            return (RSBOperation)instance;
        }

        public RSBFormatter GetFormatter(string name, BusContext context)
        {
            object instance = FindInstance(name, FormatterKind, context);
            if (instance == null)
            {
                throw new RSBException("rsb:load_formatter", AttributeEncoder.JoinText<string, string, string>("The formatter '", name, "' could not be found.", 'ϔ', 898));
            }
            return (RSBFormatter)instance;
        }

        public RSBItemFormatter GetItemFormatter(string name, BusContext context)
        {
            object instance = FindInstance(name, ItemFormatterKind, context);
            if (instance == null)
            {
                // Item and feed formatter misses reuse the rsb:load_formatter code, so the code
                // alone does not tell them apart from a plain formatter miss.
                throw new RSBException("rsb:load_formatter", AttributeEncoder.JoinText<string, string, string>("The formatter '", name, "' could not be found.", 'ɦ', 560));
            }
            return (RSBItemFormatter)instance;
        }

        public GalveMexFormatter GetFeedFormatter(string name, BusContext context)
        {
            object instance = FindInstance(name, FeedFormatterKind, context);
            if (instance == null)
            {
                throw new RSBException("rsb:load_formatter", AttributeEncoder.JoinText<string, string, string>("The formatter '", name, "' could not be found.", 'ʢ', 756));
            }
            return (GalveMexFormatter)instance;
        }

        /// <summary>
        /// Uses one lD lookup with no prefixed fallbacks. A missing resolver or TargetType raises
        /// RSBException. A created object that is not a CompiledScript comes back from CreateIfKind
        /// as null, and the cast returns that null to the caller.
        /// </summary>
        public CompiledScript GetCompiledScript(string name, BusContext context)
        {
            MethodResolver resolver = context.GetWriter().lD(name, ScriptKind) as MethodResolver;
            if (resolver == null || (object)resolver.TargetType == null)
            {
                throw new RSBException("rsb:load_compiled_script", AttributeEncoder.JoinText<string, string, string>("The compiled script type '", name, "' could not be found.", '\u0001', 87));
            }
            return (CompiledScript)CreateIfKind(resolver, ScriptKind);
        }

        /// <summary>
        /// Looks up the type under OperationKind and resolves a method on it without creating an
        /// instance. FindMethod's result is kept only if it is a MethodInfo. A missing type or
        /// method raises RSBException with rsb:load_function.
        /// </summary>
        public MethodInfo GetFunction(string typeName, string methodName, string[] parameterTypes, BusContext context)
        {
            MethodResolver resolver = context.GetWriter().lD(typeName, OperationKind) as MethodResolver;
            if (resolver == null || (object)resolver.TargetType == null)
            {
                throw new RSBException("rsb:load_function", AttributeEncoder.JoinText<string, string, string>("The function type '", typeName, "' could not be found.", 'ɮ', 568));
            }
            MethodInfo method = (object)resolver.FindMethod(methodName, parameterTypes) as MethodInfo;
            if (method == null)
            {
                throw new RSBException("rsb:load_function", AttributeEncoder.JoinText<string, string, string>("The function '", methodName, "' could not be found.", 'ʪ', 764));
            }
            return method;
        }

        /// <summary>
        /// Candidate names are tried in a fixed order, and the first type that creates an instance
        /// of the requested kind wins. The order is the alias as given, then "MelmeTro." plus the
        /// alias. For the three formatter kinds it goes on to "MelmeTro.Formatters." plus the alias,
        /// its normalized form and the normalized raw name. Item formatters then try the same forms
        /// under "MelmeTro.ItemFormatters.". Feed formatters try "MelmeTro.FeedFormatters." with the
        /// alias, the lower-cased alias and the lower-cased raw name. Reordering the steps changes
        /// which type wins when several names resolve.
        /// </summary>
        private object FindInstance(string name, int kind, BusContext context)
        {
            IScriptLoader loader = context.GetWriter();
            // m's result becomes the alias only when it is a string. Otherwise the raw name is the
            // alias, and the alias-based and name-based steps below try identical strings.
            string alias = ValueConverter.m(name) as string;
            if (alias == null)
            {
                alias = name;
            }
            // These lD results are cast directly, so a result that is not a MethodResolver throws
            // InvalidCastException. Only the "MelmeTro." step uses as, which treats such a result
            // as a miss.
            object instance = CreateIfKind((MethodResolver)loader.lD(alias, kind), kind);
            if (instance == null)
            {
                instance = CreateIfKind(loader.lD(EventDispatcher.JoinPair<string, string>("MelmeTro.", alias, 371, 311), kind) as MethodResolver, kind);
                if (instance == null)
                {
                    instance = CreateIfKind((MethodResolver)loader.lD(alias, kind), kind);
                    // Operations never get past the "MelmeTro." attempt, because the prefixed
                    // formatter names apply only to formatter kinds.
                    if (instance == null && (kind == FormatterKind || kind == ItemFormatterKind || kind == FeedFormatterKind))
                    {
                        instance = CreateIfKind((MethodResolver)loader.lD(EventDispatcher.JoinPair<string, string>(FormattersPrefix, alias, 727, 659), kind), kind);
                        if (instance == null)
                        {
                            // NormalizePath is applied to the alias here and to the raw name next.
                            // The two steps try different names only when m supplied an alias
                            // other than name.
                            instance = CreateIfKind((MethodResolver)loader.lD(EventDispatcher.JoinPair<string, string>(FormattersPrefix, PathNormalizer.NormalizePath<string>(alias, 504, 'Ǧ'), 885, 817), kind), kind);
                        }
                        if (instance == null)
                        {
                            instance = CreateIfKind((MethodResolver)loader.lD(EventDispatcher.JoinPair<string, string>(FormattersPrefix, PathNormalizer.NormalizePath<string>(name, 731, '˅'), 26, 94), kind), kind);
                        }
                        if (instance == null && kind == ItemFormatterKind)
                        {
                            instance = CreateIfKind((MethodResolver)loader.lD(EventDispatcher.JoinPair<string, string>(ItemFormattersPrefix, alias, 744, 684), kind), kind);
                            if (instance == null)
                            {
                                instance = CreateIfKind((MethodResolver)loader.lD(EventDispatcher.JoinPair<string, string>(ItemFormattersPrefix, PathNormalizer.NormalizePath<string>(alias, 198, 'Ø'), 96, 36), kind), kind);
                            }
                            if (instance == null)
                            {
                                instance = CreateIfKind((MethodResolver)loader.lD(EventDispatcher.JoinPair<string, string>(ItemFormattersPrefix, PathNormalizer.NormalizePath<string>(name, 266, 'Ĕ'), 623, 555), kind), kind);
                            }
                        }
                        else if (instance == null && kind == FeedFormatterKind)
                        {
                            instance = CreateIfKind((MethodResolver)loader.lD(EventDispatcher.JoinPair<string, string>(FeedFormattersPrefix, alias, 354, 294), kind), kind);
                            if (instance == null)
                            {
                                // For example, alias "Atom" is tried here as
                                // "MelmeTro.FeedFormatters.atom".
                                instance = CreateIfKind((MethodResolver)loader.lD(FeedFormattersPrefix + alias.ToLowerInvariant(), kind), kind);
                            }
                            if (instance == null)
                            {
                                instance = CreateIfKind((MethodResolver)loader.lD(FeedFormattersPrefix + name.ToLowerInvariant(), kind), kind);
                            }
                        }
                    }
                }
            }
            // null means every attempt for this kind missed.
            return instance;
        }

        /// <summary>
        /// Each of these gives null: a null resolver, a null TargetType, a null from
        /// CreateInstanceOf, or an instance of another kind. FindInstance can then move on to its
        /// next candidate.
        /// </summary>
        private object CreateIfKind(MethodResolver resolver, int kind)
        {
            if (resolver == null)
            {
                return null;
            }
            object instance = null;
            if ((object)resolver.TargetType != null)
            {
                // A new instance is created on every call, even one discarded because of its kind.
                instance = RsaPrivateKeyReader.CreateInstanceOf<Type>(resolver.TargetType, 138, '\u00AD');
            }
            if (instance != null && GetKind(instance) == kind)
            {
                return instance;
            }
            return null;
        }

        /// <summary>
        /// The checks run in order, so an object of several of these types gets the earliest match.
        /// For example, one that is both RSBFormatter and RSBItemFormatter reports FormatterKind
        /// and is rejected by item-formatter lookups.
        /// </summary>
        private int GetKind(object instance)
        {
            if (instance is RSBOperation)
            {
                return OperationKind;
            }
            if (instance is RSBFormatter)
            {
                return FormatterKind;
            }
            if (instance is GalveMexFormatter)
            {
                return FeedFormatterKind;
            }
            if (instance is RSBItemFormatter)
            {
                return ItemFormatterKind;
            }
            if (instance is CompiledScript)
            {
                return ScriptKind;
            }
            // -1 matches no kind constant, so CreateIfKind discards such objects.
            return -1;
        }

        /// <summary>
        /// Hashtable.Clone is shallow: the new table has its own buckets but shares the key and
        /// value objects.
        /// </summary>
        internal static object CloneHashtable<T0>(T0 table, char keyA, int keyB) where T0 : Hashtable
        {
            return table.Clone();
        }
    }
}
