using System;

namespace SFTPConnector10U
{
    internal sealed class NamedBytes : SessionBase
    {
        public NamedBytes(string name, byte[] data, bool folder)
        {
            Proxy = "";
            Key = new byte[0];
            isFolder = false;

            Proxy = name;
            Key = data;
            isFolder = folder;
        }

        #region Public methods and properties
        private bool isFolder;

        /// <summary>
        /// Name of the item.
        /// </summary>
        public string GetName()
        {
            return (string)Proxy;
        }

        /// <summary>
        /// Contents as a byte array.
        /// </summary>
        public byte[] GetData()
        {
            return Key;
        }

        public bool IsSecure2()
        {
            return isFolder;
        }

        /// <summary>
        /// Sets a copy of the given contents.
        /// </summary>
        public void SetData(byte[] data)
        {
            Key = PemCodec.CopyBytes(data);
        }
        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            return MemberwiseClone();
        }

        #endregion
    }
}
