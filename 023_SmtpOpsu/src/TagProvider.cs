/*
 * Extends ICryptoTransform and IDisposable with getting and setting a tag byte array.
 */
using System;
using System.Security.Cryptography;

namespace SmtpOpsu
{
    internal interface TagProvider : ICryptoTransform, IDisposable
    {
        byte[] GetTag();

        void SetTag(byte[] tag);
    }
}
