/*
 * Describes one named property of an output item. Its type name and value text are stored as the
 * Left and Right halves of a StringPair, and a separate flag marks it as null.
 */
namespace QuadeRix
{
    internal sealed class PsProperty
    {
        private string name;
        /// <summary>
        /// Created with the instance so the type and value setters work on a fresh property without
        /// a null reference.
        /// </summary>
        private SelectionParameter.StringPair typeAndValue = new SelectionParameter.StringPair();
        private bool isNull;

        public PsProperty()
        {}

        public string GetName()
        {
            return name;
        }

        public void SetName(string value)
        {
            name = value;
        }

        public string GetTypeName()
        {
            return typeAndValue.Left;
        }

        public void SetTypeName(string value)
        {
            typeAndValue.Left = value;
        }

        public string GetValueText()
        {
            return typeAndValue.Right;
        }

        public void SetValueText(string value)
        {
            typeAndValue.Right = value;
        }

        public bool IsNull()
        {
            return isNull;
        }

        public void SetIsNull(bool value)
        {
            isNull = value;
        }

        /// <summary>
        /// Builds a new instance and copies the name, type, value text and null flag through the
        /// setters. The copy therefore owns its own StringPair, and changing one property does not
        /// change the other.
        /// </summary>
        public object Clone()
        {
            PsProperty copy = new PsProperty();
            copy.SetName(GetName());
            copy.SetTypeName(this.GetTypeName());
            copy.SetValueText(this.GetValueText());
            copy.SetIsNull(IsNull());
            return copy;
        }
    }
}
