/*
 * Represents one named attribute with a text value and a replace flag. The name is held in a
 * TextBuffer2, and a ConfigHolder holds the value in its Options buffer and the flag in IsEnabled.
 * Each constructor creates its own ConfigHolder and buffers, and Clone goes through the
 * constructor, so instances never share these objects.
 */
using System;
using static MelmeTro.api.requests_rsd;

namespace QuadeRix
{
    /// <summary>
    /// attributes object
    /// </summary>
    internal class SdbAttribute : ICloneable {
        private TextBuffer2 name;
        private ConfigHolder holder;

        /// <summary>
        /// Name and value buffers start unset and the replace flag false; SdbItem relies on this
        /// form for the blank attributes it appends.
        /// </summary>
        public SdbAttribute() {
            holder = new ConfigHolder();
        
            name = new TextBuffer2();
            
            holder.Options = new TextBuffer2();
            
            holder.IsEnabled = false;
        }

        public SdbAttribute(string attributeName) {
            holder = new ConfigHolder();
            
            name = new TextBuffer2();
            
            holder.Options = new TextBuffer2();
            
            holder.IsEnabled = false;
            
            name.Set(attributeName);
        }

        public SdbAttribute(string attributeName,
                  string attributeValue)
        {
            holder = new ConfigHolder();
            
            name = new TextBuffer2();
            
            holder.Options = new TextBuffer2();

            holder.IsEnabled = false;
            
            name.Set(attributeName);
            holder.Options.Set(attributeValue);
        }
        
        /// <summary>
        /// The replace argument goes to holder.IsEnabled, which IsReplace reads back and which
        /// PutAttributes and BatchPutAttributes turn into a Replace key with the text "true".
        /// </summary>
        public SdbAttribute(string attributeName,
                  string attributeValue,
                  bool replace) {
            holder = new ConfigHolder();
            
            name = new TextBuffer2();
            
            holder.Options = new TextBuffer2();
            
            holder.IsEnabled = replace;
            
            name.Set(attributeName);
            holder.Options.Set(attributeValue);
        }
        
        public string GetName() {
            string retval = (name.GetText() as string);
            return retval;
        }

        public bool IsReplace() {
            bool retval = holder.IsEnabled;
            return retval;
        }
        
        public string GetValue() {
            string retval = (holder.Options.GetText() as string);
            return retval;
        }

        // setting values
        public void SetName(string value) {
            name.Set(value);
        }

        public void SetReplace(bool value) {
            holder.IsEnabled = value;
        }
        
        public void SetValue(string value) {
            holder.Options.Set(value);
        }

        // ICloneable impl
        public object Clone() {
            // The name and holder are copied, so a setter on the copy leaves the original.
            return new SdbAttribute(GetName(), GetValue(), IsReplace());
        }

        /// <summary>
        /// Returns char.IsSurrogatePair(high, low): true only when high is in U+D800 to U+DBFF and
        /// low is in U+DC00 to U+DFFF.
        /// </summary>
        internal static bool IsSurrogatePairPresent(char high, char low, int key1, int key2)
        {
            return char.IsSurrogatePair(high, low);
        }
    }
}
