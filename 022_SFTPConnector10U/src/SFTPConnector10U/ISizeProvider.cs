/*
 * Internal contract that reports a size as a 64-bit integer.
 */
using System;
namespace SFTPConnector10U {
    internal interface ISizeProvider {

        Int64 GetSize();
    }
}
