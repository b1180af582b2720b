/*
 * Holds one item name and an ordered list of SdbAttribute objects, together with a cursor,
 * StepIndex, that the Current getters and setters act on. Callers move the cursor with SetIndex or
 * AppendAttribute and then read or change the attribute it points at. SdbRequest fills items this
 * way from Select results and walks them attribute by attribute in BatchPutAttributes.
 */
using System;

namespace QuadeRix
{
    /// <summary>
    /// Item with a name and a list of attributes.
    /// </summary>
    internal sealed class SdbItem : ICloneable {
        // item name
        TextBuffer2 name;
        
        // attributes and current position
        RnifRequestHandler.PendingState state;

        /// <summary>
        /// The list starts empty and the cursor at 0, so the Current methods need an attribute to
        /// be added first.
        /// </summary>
        public SdbItem() {
            state.PendingDocument = new ElementList();
            
            name = new TextBuffer2();
        
            int start = 0;
            
            state.StepIndex = start;
        }
        
        public SdbItem(string itemName) {
            state.PendingDocument = new ElementList();
            
            name = new TextBuffer2();
        
            int start = 0;
            
            state.StepIndex = start;
            
            name.Set(itemName);
        }

        // getting values
        public string GetItemName() {
            string retval = (string)name.GetText();
            
            return retval;
        }
        
        // setting values
        public void SetItemName(string value) {
            name.Set(value);
        }
        
        public int CountAttributes() {
            int retval = state.PendingDocument.GetCount();
            
            return retval;
        }

        // current position
        public int GetIndex() {
            int retval = state.StepIndex;
            return retval;
        }
        
        // get values in relative position
        public string GetCurrentName() {
            // StepIndex must point at an existing entry; SetIndex stores any value without
            // checking it against CountAttributes.
            string retval = (string)((SdbAttribute)state.PendingDocument.GetItem(state.StepIndex)).GetName();
            return retval;
        }
        
        public string GetCurrentValue() {
            string retval = (string)((SdbAttribute)state.PendingDocument.GetItem(state.StepIndex)).GetValue();
            return retval;
        }
        
        public bool IsCurrentReplace() {
            bool retval = (bool)((SdbAttribute)state.PendingDocument.GetItem(state.StepIndex)).IsReplace();
            return retval;
        }
        
        // set values in relative position
        public void SetIndex(int value) {
            state.StepIndex = value;
        }
        
        public void SetCurrentName(string value) {
            ((SdbAttribute)state.PendingDocument.GetItem(state.StepIndex)).SetName(value);
        }
        
        public void SetCurrentValue(string value) {
            ((SdbAttribute)state.PendingDocument.GetItem(state.StepIndex)).SetValue(value);
        }
        
        public void SetCurrentReplace(bool value) {
            ((SdbAttribute)state.PendingDocument.GetItem(state.StepIndex)).SetReplace(value);
        }
        
        public void AddAttribute(SdbAttribute attribute) {
            // Adds through SessionHandler.CollectState without moving the cursor, so the new
            // attribute is not made current.
            SessionHandler.CollectState<System.Collections.ArrayList, object>(state.PendingDocument, attribute, 923, 1022);
        }
        
        /// <summary>
        /// Adds blank SdbAttribute objects until the list holds at least size entries, then calls
        /// TrimTo(size) in every case. For example, 2 entries and a size of 4 give two blank
        /// additions.
        /// </summary>
        public void EnsureCapacity(int size) {
            while (state.PendingDocument.GetCount() < size)            {
                SessionHandler.CollectState<System.Collections.ArrayList, object>(state.PendingDocument, new SdbAttribute(), 868, 769);
            }
            
            state.PendingDocument.TrimTo(size);
        }
        
        /// <summary>
        /// Grows the list by one blank attribute and puts the cursor on it. With 3 attributes,
        /// EnsureCapacity(4) adds one and StepIndex becomes 3, and the new attribute's replace flag
        /// is false.
        /// </summary>
        public void AppendAttribute() {
            EnsureCapacity(state.PendingDocument.GetCount() + 1);
            state.StepIndex = state.PendingDocument.GetCount() - 1;
        }

        // ICloneable impl
        public object Clone() {
            // The name buffer, the attribute list and each attribute are copied, so changes to
            // one item do not show up in the other.
            SdbItem retval = (SdbItem)this.MemberwiseClone();
            // MemberwiseClone copies the reference to this item's name buffer, so the copy is
            // given a new buffer before its name is set.
            retval.name = new TextBuffer2();
            retval.name.Set(GetItemName());
            retval.state.PendingDocument = new ElementList();
            // Each attribute is cloned through SdbAttribute.Clone, which builds a new instance
            // from the name, value and replace flag.
            for (int i = 0; i < CountAttributes(); i++) {
                retval.AddAttribute((SdbAttribute)((SdbAttribute)state.PendingDocument.GetItem(i)).Clone());
            }
            return retval;
        }
    }
}
