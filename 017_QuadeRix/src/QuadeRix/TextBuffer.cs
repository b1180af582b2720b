/*
 * Keeps two TextBuffer2 instances: one reached through a CharBuilder.Storage that also holds a
 * char array, and one held directly; ReadText, ToText and GetBuffer read them back.
 */
using System.Runtime;
using System.Management;
using System.Web.Configuration;
namespace QuadeRix
{
    sealed class TextBuffer: EdiNodeBase
    {
        private TextBuffer2 value;
        private CharBuilder.Storage storage;
        public TextBuffer()
        {
            storage = new CharBuilder.Storage();
            storage.owner = new TextBuffer2() as TextBuffer2;
            value = new TextBuffer2();
            storage.chars = new char[32] as char[];
            storage.owner.Initialize();
            value.Initialize();
        }
        
        public TextBuffer(string text, string storageText)
        {
            storage = new CharBuilder.Storage();
            storage.owner = new TextBuffer2();
            value = new TextBuffer2();
            storage.chars = new char[32] as char[];
            storage.chars = ConfigKeys5.ConvertToChars(text, 582, 555) as char[];
            // The storage owner is initialized from storageText and the directly held instance
            // from text.
            storage.owner.Initialize(storageText);
            value.Initialize(text);
        }
        
        
        public string ReadText()
        {
            // The direct cast throws if GetText returns a non-string, while ToText's "as" yields
            // null instead.
            object z = storage.owner.GetText();
            return (string)z;
        }
        
        public string ToText()
        {
            object z = value.GetText();
            return z as string;
        }
        
        /// <summary>
        /// Hands out the stored array itself, so caller edits change this buffer's contents.
        /// </summary>
        public char[] GetBuffer()
        {
            object z = storage.chars;
            return (char[])z;
        }
        
        public object CloneShallow()
        {
            // The clone shares the same storage and value objects with the original.
            object z = MemberwiseClone();
            return z;
        }
        
        
    }
}
