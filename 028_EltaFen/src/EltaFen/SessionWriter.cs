/*
 * Serializes a tree of ConfigNode objects into a binary file, starting at the reader's current
 * node. The file opens with two version bytes, then each node is written depth-first as its name,
 * value, text, a counted list of cookie bindings and its depth, followed directly by its children.
 * Strings are stored as an int length followed by encoded bytes, and every int goes through
 * CertificateCodec.WriteInt. Failures while writing, and a failed close after a complete write,
 * surface as ArchiveException.
 */
using System.Data;
using System.Data.Common;
using System.IO;
using System;
using MelmeTro;

namespace EltaFen
{
    internal sealed class SessionWriter
    {
        /// <summary>
        /// FormatMajor and FormatMinor match the two bytes that WriteHeader puts at the start of
        /// every saved file.
        /// </summary>
        public const byte FormatMajor = 7;
        public const byte FormatMinor = 2;

        public void Save(SgmlMarkupReader reader, string path)
        {
            object stream = null;
            bool written = false;
            try
            {
                try
                {
                    // FileMode.Create makes a new file or truncates an existing one, so any
                    // previous content at path is lost as soon as Save starts.
                    stream = (StreamAdapter2)(Stream)new FileStream(path, FileMode.Create);
                    this.WriteHeader((StreamAdapter2)stream);
                    object root = reader.currentNode;
                    this.WriteNode(stream as StreamAdapter2, (ConfigNode)root);
                    // Set only after the whole tree is written; the finally block uses it to
                    // decide whether a close error should be reported.
                    written = true;
                }
                catch (Exception exception)
                {
                    object error;
                    error = exception;
                    // Any failure while opening or writing, including an invalid path or a failed
                    // cast, is rethrown wrapped in an ArchiveException.
                    throw new ArchiveException(error as Exception);
                }
            }
            finally
            {
                // A failing Close is swallowed only after a failed write, so it cannot replace the
                // exception already thrown from the try block.
                object ignored;
                bool noStream = (StreamAdapter2)stream == null;
                if (!noStream)
                {
                    try
                    {
                        (stream as StreamAdapter2).Close();
                    }
                    catch (IOException closeError)
                    {
                        ignored = closeError;
                        if (written)
                        {
                            throw new ArchiveException(closeError);
                        }
                    }
                }
            }
        }

        private void WriteHeader(StreamAdapter2 stream)
        {
            object header;
            // The bytes 7 and 2 are the values of FormatMajor and FormatMinor, written in that
            // order.
            Array bytes = new byte[2];
            ((byte[])(object)bytes)[0] = 7;
            ((object)bytes as byte[])[1] = 2;
            header = (byte[])(object)bytes;
            stream.WriteBytes((byte[])header, 0, (header as byte[]).Length);
        }

        /// <summary>
        /// The field order here is the file layout for a node: local name, value, formatted text
        /// buffer, binding count, the bindings, then depth.
        /// </summary>
        private void WriteNode(StreamAdapter2 stream, ConfigNode node)
        {
            this.WriteString(stream, node.GetLocalName());
            this.WriteString(stream, node.GetValue());
            this.WriteString(stream, AesCounter.FormatValue<object>(node.textBuffer, 188, 249));
            this.WriteInt(stream, node.bindings.t());
            for (int index = 0; index < node.bindings.t(); index++)
            {
                // Each entry in bindings must be a Cookie, or the cast throws and Save reports it
                // as an ArchiveException.
                MessageBase binding = (Cookie)node.bindings.G(index);
                WriteCookie(stream, (object)binding as Cookie);
            }
            this.WriteInt(stream, node.GetDepth());
            // Children follow the depth value with no count of their own. Each child is written as
            // a full nested record before the next sibling, giving a pre-order walk of the
            // subtree.
            object child = node.GetFirstChild();
            while (!(child as ConfigNode == null))
            {
                this.WriteNode(stream, (ConfigNode)child);
                child = ((ConfigNode)child).GetNextSibling();
            }
        }

        private void WriteAttribute(StreamAdapter2 stream, ConfigAttribute attribute)
        {
            // Stores an attribute as two strings, its prefix followed by its value.
            this.WriteString(stream, attribute.GetPrefix());
            this.WriteString(stream, attribute.GetValue());
        }

        private void WriteCookie(StreamAdapter2 stream, Cookie cookie)
        {
            ICloneable prefix = cookie.GetPath();
            // A null or zero-length path means the name is written alone; otherwise it is written
            // as path:name. For example, path "p" and name "n" give "p:n", the same form
            // Cookie.Matches accepts.
            bool noPrefix = ((string)(object)prefix) == null || !(ConnectionBase.MeasureLength<string>((string)(object)prefix, 741, '˱') > 0);
            if (!noPrefix)
            {
                this.WriteString(stream, SystemHelpers.ConcatValues<object, object, object>((string)(object)prefix, (object)':', cookie.GetName(), 1017, 926));
            }
            else
            {
                this.WriteString(stream, cookie.GetName());
            }
            this.WriteString(stream, cookie.GetDomain());
            this.WriteString(stream, cookie.GetValue());
        }

        private void WriteString(StreamAdapter2 stream, string text)
        {
            object bytes;
            // Null and empty text give the same output, a single zero int with no bytes after it,
            // so the two cannot be told apart in the file.
            bool hasText = text != null && ConnectionBase.MeasureLength<string>(text, 816, '̤') != 0;
            if (!hasText)
            {
                this.WriteInt(stream, 0);
            }
            else
            {
                // The length prefix comes from measuring the text, separately from the byte array
                // written after it.
                this.WriteInt(stream, ConnectionBase.MeasureLength<string>(text, 952, 'ά'));
                bytes = CertificateCodec.EncodeDefaultBytes(text);
                stream.WriteBytes(bytes as byte[], 0, (bytes as byte[]).Length);
            }
        }

        private void WriteInt(StreamAdapter2 stream, int value)
        {
            // The whole byte array returned for the value is written.
            object bytes = CertificateCodec.WriteInt(value);
            stream.WriteBytes(bytes as byte[], 0, (bytes as byte[]).Length);
        }

        public SessionWriter()
        {
        }

        internal static string GetScheme<T0>(T0 builder, short seed, char salt) where T0 : UriBuilder
        {
            // Returns the builder's Scheme part, the protocol name of the URI being built.
            return builder.Scheme;
        }

        internal static void ConfigureCommand<T0, T1>(T1 args, T0 command, short seed, int salt) where T0 : IDbCommand where T1 : RowUpdatingEventArgs
        {
            // Assigns command as the command for the row update described by args.
            args.Command = command;
        }
    }
}
