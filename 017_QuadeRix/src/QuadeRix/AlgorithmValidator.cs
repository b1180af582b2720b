namespace QuadeRix
{
    /// <summary>
    /// A segment reference in a SEF set or loop: the segment id (H) and whether it is the
    /// segment that starts its loop (set by ListItemGroup through v).
    /// </summary>
    internal sealed class AlgorithmValidator : EdiNodeBase
    {
        private TextBuffer2 id = new TextBuffer2();
        private bool loopStart;

        public AlgorithmValidator(string id)
        {
            this.id.Set(id);
        }

        public string H()
        {
            return (string)this.id.GetText();
        }

        public void v(bool value)
        {
            this.loopStart = value;
        }

        /// <summary>Sets a cipher's feedback size (SymmetricCipherBase.SetFeedbackSize).</summary>
        internal static void l<T0>(T0 algorithm, int value, int key1, int key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
        {
            algorithm.FeedbackSize = value;
        }
    }
}
