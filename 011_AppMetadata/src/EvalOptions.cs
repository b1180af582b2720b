/*
 * Mutable holder of two evaluation switches, read and set through get/set method pairs: enabled,
 * which defaults to true, and strict, which defaults to false.
 */
namespace App.Metadata
{
    internal sealed class EvalOptions
    {
        public bool IsEnabled()
        {
            bool result = this.enabled;
            return result;
        }
        public void SetEnabled(bool value)
        {
            this.enabled = value;
        }
        public bool IsStrict()
        {
            bool result = this.strict;
            return result;
        }
        public void SetStrict(bool value)
        {
            this.strict = value;
        }
        private bool enabled = true;
        private bool strict = false;
    }
}
