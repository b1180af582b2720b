/*
 * Wraps an EdiSegment as a node of type 1. Its local name is the segment's identity, its namespace
 * is the segment's content, and the segment itself is returned as its sequence owner. The class
 * also holds small static helpers, each forwarding one call to the framework: a Hashtable key
 * check, a character search in a string, the Windows Forms message-loop flag, the directory part
 * of a path and a UTC conversion.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;

namespace AS2Connector34y
{
    internal sealed class EdiElementNode2 : NodeBase
    {
        private EdiSegment segment;
        public EdiElementNode2(EdiSegment SegmentDef)
        {
            this.segment = SegmentDef;
        }
        public override string GetLocalName()
        {
            // Identity comes from the segment's definition when one is set, and from its content
            // string otherwise.
            return this.segment.GetIdentity();
        }
        public override string GetNamespace()
        {
            return (this.segment.GetContent()) as string;
        }
        public override int GetNodeType()
        {
            // 1 is the code that EdiNodeFactory.CreateNodeOfType maps to this class.
            return 1;
        }
        public override EdiSegment GetSequenceOwner()
        {
            return this.segment;
        }
        internal static bool HasKey<TKey, TTable>(TTable collection, TKey key, int seed1, int seed2)
            where TTable : Hashtable
        {
            return collection.ContainsKey(key);
        }
        internal static int IndexOfChar<T>(T text, char character, int seed1, int seed2)
            where T : class
        {
            // The cast through object throws InvalidCastException unless text is a string, and a
            // null text throws on IndexOf. A character that is not found gives -1.
            return ((string)(object)text).IndexOf(character);
        }
        internal static bool IsMessageLoopRunning(char seed1, short seed2)
        {
            return System.Windows.Forms.Application.MessageLoop;
        }
        internal static string NormalizeDirectory<T>(T path, int seed1, int seed2)
            where T : class
        {
            return System.IO.Path.GetDirectoryName((string)(object)path);
        }
        internal static DateTime ToUtcTime(ref DateTime value, short seed1, short seed2)
        {
            return value.ToUniversalTime();
        }
    }
}
