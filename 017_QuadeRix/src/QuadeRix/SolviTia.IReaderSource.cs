namespace QuadeRix {
    internal interface IReaderSource {
        /// <summary>
        /// Returns a BigNumber, despite what the method name suggests.
        /// </summary>
        BigNumber GetReader();
    }
}
