namespace QuadeRix {
    internal interface IReaderSource {
        /// <summary>
        /// Returns the key's modulus, despite what the method name suggests.
        /// </summary>
        BigIntegerValue GetReader();
    }
}
