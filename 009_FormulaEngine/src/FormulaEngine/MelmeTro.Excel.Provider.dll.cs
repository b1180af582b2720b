/*
 * Wraps Windows SSPI calls for a TLS-style secure channel and adds a small layer that picks native
 * Windows functions by platform. SecureChannelHelpers builds SecBufferDesc descriptors over
 * caller-owned SecBuffer values and byte arrays, pinning managed memory only for the duration of
 * each native call. It covers handshake steps, encrypting and decrypting records, control tokens
 * for shutdown and alerts, context attribute queries and a certificate chain policy check. The
 * handshake methods create a context handle when given null and hand it back by ref, so later
 * steps and queries reuse the same handle. PlatformInterop routes memory copies, time conversions
 * and error lookups to kernel32 on Win32NT, to coredll on WinCE, and throws on any other platform.
 */
using nsoftware.Sys.Internal.Public;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace FormulaEngine
{
    /// <summary>
    /// Stateless helpers; every method takes its handles and buffers from the caller and returns
    /// the native status (or, in EncryptRecord, throws on failure) instead of keeping anything
    /// between calls.
    /// </summary>
    internal sealed class SecureChannelHelpers
    {
        /// <summary>
        /// Points the caller's buffer at a local 4-byte token holding 1 and applies it to the
        /// context as a one-buffer control token. Unlike SendAlert, it makes no follow-up context
        /// call here, so no outgoing token is produced by this method.
        /// </summary>
        internal static unsafe int SendShutdownToken(ref SecBuffer buffer, ref SecHandle context)
        {
            SecBufferDesc descriptor = default;
            uint shutdownToken = 1u;
            fixed (SecBuffer* bufferPointer = &buffer)
            {
                // The buffer refers to a stack local, so its pointer is only meaningful during
                // this call.
                buffer.pvBuffer = (byte*)(&shutdownToken);
                buffer.BufferType = 2u;
                buffer.cbBuffer = 4;
                descriptor.cBuffers = 1u;
                descriptor.pBuffers = bufferPointer;
                descriptor.ulVersion = 0u;
                // The native status is returned as is; a negative value means failure.
                int result = WinSSL.ApplyControlToken.Invoke(context, ref descriptor);
                return result;
            }
        }

        /// <summary>
        /// Applies an alert control token to the context, then runs one more context step with no
        /// input so the package can produce output through the same descriptor. isFatal picks alert
        /// type 2, otherwise 1; alertNumber is passed through unchanged.
        /// </summary>
        internal static unsafe int SendAlert(ref SecBuffer buffer, SecHandle credentials, SecHandle context, uint contextRequirements, bool isServer, bool isFatal, uint alertNumber)
        {
            SecBufferDesc descriptor = default;
            fixed (SecBuffer* bufferPointer = &buffer)
            {
                SCHANNEL_ALERT_TOKEN alertToken = default;
                alertToken.dwTokenType = 2u;
                alertToken.dwAlertType = (uint)(isFatal ? 2 : 1);
                alertToken.dwAlertNumber = alertNumber;
                buffer.pvBuffer = (byte*)(&alertToken);
                buffer.BufferType = 2u;
                // The buffer length is the struct size, so the package reads the whole token.
                buffer.cbBuffer = sizeof(SCHANNEL_ALERT_TOKEN);
                descriptor.cBuffers = 1u;
                descriptor.pBuffers = bufferPointer;
                descriptor.ulVersion = 0u;
                int result = WinSSL.ApplyControlToken.Invoke(context, ref descriptor);
                // A failed token application stops here, before any context step is attempted.
                if (result < 0)
                {
                    return result;
                }
                uint contextAttributes = 0u;
                ulong expiry = 0ul;
                // The server side continues through AcceptSecurityContext and the client side
                // through InitializeSecurityContext, matching the role that built the context.
                if (isServer)
                {
                    result = SecurityBase.AcceptSecurityContext(credentials, context, null, contextRequirements, 16u, null, &descriptor, ref contextAttributes, ref expiry);
                }
                else
                {
                    result = SecurityBase.InitializeSecurityContext(credentials, context, null, contextRequirements, 0u, 16u, null, 0u, null, &descriptor, ref contextAttributes, ref expiry);
                }
                return result;
            }
        }

        /// <summary>
        /// Encrypts messageSize bytes in place inside data, which must already be laid out as
        /// header, message, then trailer. For example, headerSize 5, messageSize 100 and
        /// trailerSize 36 put the message at data+5 and the trailer at data+105, so data needs at
        /// least 141 bytes.
        /// </summary>
        internal static unsafe int EncryptRecord(byte[] data, int headerSize, int trailerSize, int messageSize, SecHandle context)
        {
            SecBufferDesc descriptor = default;
            SecBuffer[] buffers = new SecBuffer[4];
            fixed (byte* dataPointer = data)
            {
                buffers[0].pvBuffer = dataPointer;
                buffers[0].cbBuffer = headerSize;
                buffers[0].BufferType = 7u;
                buffers[1].pvBuffer = dataPointer + headerSize;
                buffers[1].cbBuffer = messageSize;
                buffers[1].BufferType = 1u;
                buffers[2].pvBuffer = dataPointer + headerSize + messageSize;
                buffers[2].cbBuffer = trailerSize;
                buffers[2].BufferType = 6u;
                // The fourth buffer is left empty with type 0; only the first three carry data.
                buffers[3].pvBuffer = null;
                buffers[3].cbBuffer = 0;
                buffers[3].BufferType = 0u;
                descriptor.ulVersion = 0u;
                descriptor.cBuffers = 4u;
                int totalSize;
                fixed (SecBuffer* buffersPointer = buffers)
                {
                    descriptor.pBuffers = buffersPointer;
                    int status = WinSSL.EncryptMessage.Invoke(context, 0u, &descriptor, 0u);
                    if (status < 0)
                    {
                        // Unlike the other helpers, a failure here is raised as NSSystemException
                        // with a formatted status text instead of being returned.
                        string message = "Error encrypting data: " + QosNativeInterop.FormatWin32Error(status);
                        throw new NSSystemException(message);
                    }
                    // The sizes are read back after the call, so the total reflects any length the
                    // package wrote into the buffers, not the sizes passed in.
                    totalSize = buffers[0].cbBuffer + buffers[1].cbBuffer + buffers[2].cbBuffer;
                    return totalSize;
                }
            }
        }

        /// <summary>
        /// Starts a client handshake with no input, naming targetName as the peer. The package
        /// fills outputBuffer with its own memory; the caller reads it with ReadBufferBytes and
        /// releases it with FreeBuffer.
        /// </summary>
        internal static unsafe int BeginHandshake(SecHandle credentials, string targetName, uint contextRequirements, ref uint contextAttributes, ref ulong expiry, ref SecHandle context, ref SecBuffer outputBuffer)
        {
            SecBufferDesc descriptor = default;
            // The output buffer starts empty so the package supplies both the memory and the
            // length.
            outputBuffer.pvBuffer = null;
            outputBuffer.BufferType = 2u;
            outputBuffer.cbBuffer = 0;
            fixed (SecBuffer* bufferPointer = &outputBuffer)
            {
                descriptor.cBuffers = 1u;
                descriptor.pBuffers = bufferPointer;
                descriptor.ulVersion = 0u;
                // On the first call context is null, so a fresh handle is passed as the output
                // handle while null is passed as the existing context; on later calls the same
                // handle serves as both.
                SecHandle newContext = context == null ? new SecHandle() : context;
                int result = SecurityBase.InitializeSecurityContext(credentials, context, targetName, contextRequirements, 0u, 16u, null, 0u, newContext, &descriptor, ref contextAttributes, ref expiry);
                // The context is replaced even when the call fails, so the caller always holds the
                // handle the package was given.
                context = newContext;
                return result;
            }
        }

        /// <summary>
        /// Returns the buffer's raw data pointer as a native integer so callers can test it against
        /// zero or pass it on without unsafe code.
        /// </summary>
        internal static unsafe nint GetBufferPointer(SecBuffer buffer)
        {
            nint pointer = (IntPtr)(void*)buffer.pvBuffer;
            return pointer;
        }

        /// <summary>
        /// Releases memory the security package allocated for a buffer, such as the output token
        /// from a handshake step; it is not meant for buffers pointing into managed arrays.
        /// </summary>
        internal static unsafe void FreeBuffer(SecBuffer buffer)
        {
            SecurityBase.FreeContextBuffer(buffer.pvBuffer);
        }

        /// <summary>
        /// Copies cbBuffer bytes out of native memory into a new managed array. With cbBuffer 0 the
        /// result is an empty array and the copy moves nothing.
        /// </summary>
        internal static unsafe byte[] ReadBufferBytes(SecBuffer buffer)
        {
            byte[] bytes = new byte[buffer.cbBuffer];
            fixed (byte* bytesPointer = bytes)
            {
                PlatformInterop.MoveMemory(bytesPointer, buffer.pvBuffer, buffer.cbBuffer);
            }
            return bytes;
        }

        /// <summary>
        /// Feeds the bytes of data from offset up to dataLength into one handshake step, as server
        /// or client, and collects any reply in outputBuffer. inputBuffers needs at least two
        /// elements; the package uses the second to report leftover bytes, which CopyExtraData then
        /// handles.
        /// </summary>
        internal static unsafe int StepHandshake(byte[] data, SecBuffer[] inputBuffers, uint contextRequirements, SecHandle credentials, bool isServer, int dataLength, int offset, ref SecBuffer outputBuffer, ref SecHandle context, ref uint contextAttributes, ref ulong expiry)
        {
            SecBufferDesc inputDescriptor = default, outputDescriptor = default;
            int result;
            fixed (byte* dataPointer = data)
            {
                inputBuffers[0].pvBuffer = dataPointer + offset;
                // For example, dataLength 300 and offset 20 hand the package 280 bytes starting at
                // data+20.
                inputBuffers[0].cbBuffer = dataLength - offset;
                inputBuffers[0].BufferType = 2u;
                inputBuffers[1].pvBuffer = null;
                inputBuffers[1].cbBuffer = 0;
                // An empty second buffer gives the package a place to report extra input it did
                // not consume.
                inputBuffers[1].BufferType = 0u;
                fixed (SecBuffer* inputPointer = inputBuffers)
                {
                    inputDescriptor.cBuffers = 2u;
                    inputDescriptor.pBuffers = inputPointer;
                    inputDescriptor.ulVersion = 0u;
                    outputBuffer.pvBuffer = null;
                    outputBuffer.BufferType = 2u;
                    outputBuffer.cbBuffer = 0;
                    fixed (SecBuffer* outputPointer = &outputBuffer)
                    {
                        outputDescriptor.cBuffers = 1u;
                        outputDescriptor.pBuffers = outputPointer;
                        outputDescriptor.ulVersion = 0u;
                        // Same handle rule as BeginHandshake: a null context gets a fresh output
                        // handle, otherwise the existing one is reused.
                        SecHandle newContext = context == null ? new SecHandle() : context;
                        if (isServer)
                        {
                            result = SecurityBase.AcceptSecurityContext(credentials, context, &inputDescriptor, contextRequirements, 16u, newContext, &outputDescriptor, ref contextAttributes, ref expiry);
                        }
                        else
                        {
                            // No target name is passed on client continuation steps; only
                            // BeginHandshake supplies it.
                            result = SecurityBase.InitializeSecurityContext(credentials, context, null, contextRequirements, 0u, 16u, &inputDescriptor, 0u, newContext, &outputDescriptor, ref contextAttributes, ref expiry);
                        }
                        // The pointers left in inputBuffers refer into data, which is no longer
                        // pinned after this method returns.
                        context = newContext;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// When the last step left extra bytes, meaning buffers[1] is SECBUFFER_EXTRA (5), those
        /// bytes are the tail of the input in buffers[0]. destination is the input array the last
        /// step read from offset on; the extra bytes are moved to offset, and offset advances past
        /// them. For example, with 300 bytes of input and 40 extra bytes, the copy starts at
        /// input + 260.
        /// </summary>
        internal static unsafe void CopyExtraData(byte[] destination, SecBuffer[] buffers, ref int offset)
        {
            fixed (byte* destinationPointer = destination)
            {
                // Only a non-empty type-5 second buffer triggers the move; in any other case
                // offset stays unchanged.
                if (buffers[1].BufferType == 5u && buffers[1].cbBuffer > 0)
                {
                    byte* target = destinationPointer + offset;
                    // The pointer in buffers[0] was only valid while the last step pinned the
                    // input, so the extra bytes are read from destination, pinned here.
                    byte* source = target + buffers[0].cbBuffer - buffers[1].cbBuffer;
                    // The target lies below the source, so the forward byte copy used on WinCE in
                    // MoveMemory does not overwrite bytes before reading them.
                    PlatformInterop.MoveMemory(target, source, buffers[1].cbBuffer);
                    offset = offset + buffers[1].cbBuffer;
                }
            }
        }

        /// <summary>
        /// Fills connectionInfo from the context using attribute 90 and returns the native status;
        /// the struct is pinned only for the call.
        /// </summary>
        internal static unsafe int QueryConnectionInfo(SecHandle context, ref SecPkgContext_ConnectionInfo connectionInfo)
        {
            fixed (SecPkgContext_ConnectionInfo* infoPointer = &connectionInfo)
            {
                int result = SecurityBase.QueryContextAttributes(context, 90u, infoPointer);
                return result;
            }
        }

        /// <summary>
        /// Fills streamSizes from the context using attribute 4 and returns the native status
        /// without checking it.
        /// </summary>
        internal static unsafe int QueryStreamSizes(SecHandle context, ref SecPkgContext_StreamSizes streamSizes)
        {
            fixed (SecPkgContext_StreamSizes* sizesPointer = &streamSizes)
            {
                int result = SecurityBase.QueryContextAttributes(context, 4u, sizesPointer);
                return result;
            }
        }

        /// <summary>
        /// certificate is both input and output: its value seeds the local pointer, whose address
        /// is passed to the query, and the pointer the package writes back is returned through the
        /// same ref.
        /// </summary>
        internal static unsafe int QueryRemoteCertificate(SecHandle context, ref nint certificate)
        {
            CERT_CONTEXT* certificateContext = (CERT_CONTEXT*)(void*)certificate;
            int result = SecurityBase.QueryContextAttributes(context, 83u, &certificateContext);
            certificate = (IntPtr)(void*)certificateContext;
            return result;
        }

        /// <summary>
        /// Checks a certificate chain against policy 4, with SSL-style extra parameters carrying
        /// authType and an optional server name. The bool result comes from the native call; status
        /// carries the detailed error and chain position.
        /// </summary>
        internal static unsafe bool VerifyCertificateChainPolicy(string serverName, nint chainContext, uint authType, int flags, ref CERT_CHAIN_POLICY_STATUS status)
        {
            SslPolicyCallbackData sslPolicy = default;
            ChainPolicyParameters policyParameters = default;
            fixed (char* serverNamePointer = serverName)
            {
                sslPolicy.Size = sizeof(SslPolicyCallbackData);
                sslPolicy.AuthType = authType;
                sslPolicy.Checks = 0u;
                // When the top bit of flags (0x80000000) is set, no server name is passed, so the
                // name is not compared; otherwise serverName stays pinned for the call.
                sslPolicy.ServerName = (flags & 2147483648L) != 0L ? null : serverNamePointer;
                policyParameters.Size = sizeof(ChainPolicyParameters);
                policyParameters.Flags = flags;
                policyParameters.ExtraPolicyPara = &sslPolicy;
                // status is reset and its size set before the call, so stale values from an
                // earlier check cannot leak into this result.
                status.cbSize = sizeof(CERT_CHAIN_POLICY_STATUS);
                status.dwError = 0u;
                status.lChainIndex = 0u;
                status.lElementIndex = 0u;
                status.pvExtraPolicyStatus = null;
                fixed (CERT_CHAIN_POLICY_STATUS* statusPointer = &status)
                {
                    bool result = NativeSecurityMethods.CertVerifyCertificateChainPolicy((void*)4, (void*)chainContext, &policyParameters, statusPointer);
                    return result;
                }
            }
        }

        /// <summary>
        /// Decrypts the record bytes of data between offset and length in place, using four buffers
        /// that the package fills in to describe the decrypted data and any extra bytes. buffers
        /// must have at least four elements; the status is returned, not thrown.
        /// </summary>
        internal static unsafe int DecryptRecord(SecBuffer[] buffers, SecHandle context, byte[] data, int offset, int length)
        {
            SecBufferDesc descriptor;
            fixed (byte* dataPointer = data)
            {
                buffers[0].pvBuffer = dataPointer + offset;
                // For example, offset 10 and length 110 hand the package 100 bytes starting at
                // data+10.
                buffers[0].cbBuffer = length - offset;
                buffers[0].BufferType = 1u;
                buffers[1].pvBuffer = null;
                buffers[1].cbBuffer = 0;
                // The last three buffers start empty with type 0 so the package can fill them.
                buffers[1].BufferType = 0u;
                buffers[2].pvBuffer = null;
                buffers[2].cbBuffer = 0;
                buffers[2].BufferType = 0u;
                buffers[3].pvBuffer = null;
                buffers[3].cbBuffer = 0;
                buffers[3].BufferType = 0u;
                descriptor.ulVersion = 0u;
                descriptor.cBuffers = 4u;
                fixed (SecBuffer* buffersPointer = buffers)
                {
                    descriptor.pBuffers = buffersPointer;
                    int result = WinSSL.DecryptMessage.Invoke(context, &descriptor, 0u, null);
                    return result;
                }
            }
        }
    }

    /// <summary>
    /// Each wrapper tests Environment.OSVersion.Platform on every call, uses the kernel32 import on
    /// Win32NT and the coredll import on WinCE, and throws SystemException naming the OS version on
    /// any other platform.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class PlatformInterop
    {
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private unsafe static extern int RtlMoveMemory(byte* destination, byte* source, int length);

        [DllImport("kernel32.dll", EntryPoint = "FileTimeToLocalFileTime")]
        private unsafe static extern bool FileTimeToLocalFileTime(MYFILETIME* fileTime, MYFILETIME* localFileTime);

        [DllImport("coredll.dll", EntryPoint = "FileTimeToLocalFileTime")]
        private unsafe static extern bool FileTimeToLocalFileTimeCe(MYFILETIME* fileTime, MYFILETIME* localFileTime);

        [DllImport("kernel32.dll", EntryPoint = "FileTimeToSystemTime")]
        private unsafe static extern bool FileTimeToSystemTime(MYFILETIME* fileTime, SYSTEMTIME* systemTime);

        [DllImport("coredll.dll", EntryPoint = "FileTimeToSystemTime")]
        private unsafe static extern bool FileTimeToSystemTimeCe(MYFILETIME* fileTime, SYSTEMTIME* systemTime);

        [DllImport("kernel32.dll", EntryPoint = "GetSystemTime")]
        private static extern bool GetSystemTime(ref SYSTEMTIME systemTime);

        [DllImport("coredll.dll", EntryPoint = "GetSystemTime")]
        private static extern bool GetSystemTimeCe(ref SYSTEMTIME systemTime);

        [DllImport("kernel32.dll", EntryPoint = "SystemTimeToFileTime")]
        private static extern bool SystemTimeToFileTime(ref SYSTEMTIME systemTime, ref MYFILETIME fileTime);

        [DllImport("coredll.dll", EntryPoint = "SystemTimeToFileTime")]
        private static extern bool SystemTimeToFileTimeCe(ref SYSTEMTIME systemTime, ref MYFILETIME fileTime);

        [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
        private static extern int GetLastError();

        [DllImport("coredll.dll", EntryPoint = "GetLastError")]
        private static extern int GetLastErrorCe();

        [DllImport("kernel32.dll", EntryPoint = "FormatMessage", CharSet = CharSet.Auto)]
        private static extern int FormatMessage(int flags, nint source, int messageId, int languageId, ref nint buffer, int size, nint arguments);

        [DllImport("coredll.dll", EntryPoint = "FormatMessage", CharSet = CharSet.Auto)]
        private static extern int FormatMessageCe(int flags, nint source, int messageId, int languageId, ref nint buffer, int size, nint arguments);

        /// <summary>
        /// Converts a FILETIME to local time, then to calendar fields, and formats them with
        /// format, where {0} is day, {1} the month abbreviation, {2} year, {3} hour, {4} minute and
        /// {5} second. Either conversion failing returns an empty string instead of throwing.
        /// </summary>
        internal static unsafe string FormatFileTime(MYFILETIME fileTime, string format)
        {
            SYSTEMTIME systemTime;
            MYFILETIME localFileTime;
            string result;
            bool succeeded = ToLocalFileTime(&fileTime, &localFileTime);
            if (!succeeded)
            {
                result = "";
            }
            else
            {
                succeeded = PlatformInterop.ConvertFileTimeToSystemTime(&localFileTime, &systemTime);
                if (!succeeded)
                {
                    result = "";
                }
                else
                {
                    string pattern = format;
                    object[] values = new object[6];
                    values[0] = systemTime.wDay;
                    // MonthNames has an empty entry at index 0, so wMonth 1 through 12 index the
                    // abbreviations directly; wMonth 3 picks "Mar".
                    values[1] = PlatformInterop.MonthNames[(int)systemTime.wMonth];
                    values[2] = systemTime.wYear;
                    values[3] = systemTime.wHour;
                    values[4] = systemTime.wMinute;
                    values[5] = systemTime.wSecond;
                    result = string.Format(pattern, values);
                }
            }
            return result;
        }

        /// <summary>
        /// Copies length bytes from source to destination through RtlMoveMemory on Win32NT, or with
        /// a manual loop on WinCE.
        /// </summary>
        internal unsafe static int MoveMemory(byte* destination, byte* source, int length)
        {
            string message;
            int result;
            bool notNt = !(Environment.OSVersion.Platform == PlatformID.Win32NT);
            if (!notNt)
            {
                result = PlatformInterop.RtlMoveMemory(destination, source, length);
            }
            else
            {
                notNt = !(Environment.OSVersion.Platform == PlatformID.WinCE);
                if (!notNt)
                {
                    // The loop copies forward one byte at a time, so it gives the same result as a
                    // block move only when destination is not inside the source range ahead of
                    // source.
                    for (int index = 0; index < length; index++)
                    {
                        destination[index] = source[index];
                    }
                    // The WinCE path always reports 0, since no native call produces a result
                    // there.
                    result = 0;
                }
                else
                {
                    message = string.Format("RtlMoveMemory not supported on current operating system ({0}).", Environment.OSVersion.ToString());
                    throw new SystemException(message);
                }
            }
            return result;
        }

        /// <summary>
        /// Turns a UTC FILETIME into local time, returning the native success flag; FormatFileTime
        /// relies on this as its first step.
        /// </summary>
        internal unsafe static bool ToLocalFileTime(MYFILETIME* fileTime, MYFILETIME* localFileTime)
        {
            string message;
            bool result;
            bool notNt = !(Environment.OSVersion.Platform == PlatformID.Win32NT);
            if (!notNt)
            {
                result = PlatformInterop.FileTimeToLocalFileTime(fileTime, localFileTime);
            }
            else
            {
                notNt = !(Environment.OSVersion.Platform == PlatformID.WinCE);
                if (!notNt)
                {
                    result = PlatformInterop.FileTimeToLocalFileTimeCe(fileTime, localFileTime);
                }
                else
                {
                    message = string.Format("FileTimeToLocalFileTime not supported on current operating system ({0}).", Environment.OSVersion.ToString());
                    throw new SystemException(message);
                }
            }
            return result;
        }

        /// <summary>
        /// Splits a FILETIME into SYSTEMTIME fields such as year, month and day; FormatFileTime
        /// calls this after the local-time conversion.
        /// </summary>
        internal unsafe static bool ConvertFileTimeToSystemTime(MYFILETIME* fileTime, SYSTEMTIME* systemTime)
        {
            string message;
            bool result;
            bool notNt = !(Environment.OSVersion.Platform == PlatformID.Win32NT);
            if (!notNt)
            {
                result = PlatformInterop.FileTimeToSystemTime(fileTime, systemTime);
            }
            else
            {
                notNt = !(Environment.OSVersion.Platform == PlatformID.WinCE);
                if (!notNt)
                {
                    result = PlatformInterop.FileTimeToSystemTimeCe(fileTime, systemTime);
                }
                else
                {
                    message = string.Format("FileTimeToSystemTime not supported on current operating system ({0}).", Environment.OSVersion.ToString());
                    throw new SystemException(message);
                }
            }
            return result;
        }

        /// <summary>
        /// Fills systemTime with the current UTC time from the platform's GetSystemTime.
        /// </summary>
        internal static bool GetCurrentSystemTime(ref SYSTEMTIME systemTime)
        {
            string message;
            bool result;
            bool notNt = !(Environment.OSVersion.Platform == PlatformID.Win32NT);
            if (!notNt)
            {
                result = PlatformInterop.GetSystemTime(ref systemTime);
            }
            else
            {
                notNt = !(Environment.OSVersion.Platform == PlatformID.WinCE);
                if (!notNt)
                {
                    result = PlatformInterop.GetSystemTimeCe(ref systemTime);
                }
                else
                {
                    message = string.Format("GetSystemTime not supported on current operating system ({0}).", Environment.OSVersion.ToString());
                    throw new SystemException(message);
                }
            }
            return result;
        }

        /// <summary>
        /// Packs SYSTEMTIME fields back into a FILETIME, returning the native success flag.
        /// </summary>
        internal static bool ConvertSystemTimeToFileTime(ref SYSTEMTIME systemTime, ref MYFILETIME fileTime)
        {
            string message;
            bool result;
            bool notNt = !(Environment.OSVersion.Platform == PlatformID.Win32NT);
            if (!notNt)
            {
                result = PlatformInterop.SystemTimeToFileTime(ref systemTime, ref fileTime);
            }
            else
            {
                notNt = !(Environment.OSVersion.Platform == PlatformID.WinCE);
                if (!notNt)
                {
                    result = PlatformInterop.SystemTimeToFileTimeCe(ref systemTime, ref fileTime);
                }
                else
                {
                    message = string.Format("SystemTimeToFileTime not supported on current operating system ({0}).", Environment.OSVersion.ToString());
                    throw new SystemException(message);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the calling thread's last native error code at the moment of the call, so any
        /// native call in between can change what it returns.
        /// </summary>
        internal static int GetLastErrorCode()
        {
            string message;
            int result;
            bool notNt = !(Environment.OSVersion.Platform == PlatformID.Win32NT);
            if (!notNt)
            {
                result = PlatformInterop.GetLastError();
            }
            else
            {
                notNt = !(Environment.OSVersion.Platform == PlatformID.WinCE);
                if (!notNt)
                {
                    result = PlatformInterop.GetLastErrorCe();
                }
                else
                {
                    message = string.Format("GetLastError not supported on current operating system ({0}).", Environment.OSVersion.ToString());
                    throw new SystemException(message);
                }
            }
            return result;
        }

        /// <summary>
        /// Private because only GetLastErrorMessage uses it; it forwards all seven arguments
        /// unchanged to the platform's FormatMessage.
        /// </summary>
        private static int FormatPlatformMessage(int flags, nint source, int messageId, int languageId, ref nint buffer, int size, nint arguments)
        {
            string message;
            int result;
            bool notNt = !(Environment.OSVersion.Platform == PlatformID.Win32NT);
            if (!notNt)
            {
                result = PlatformInterop.FormatMessage(flags, source, messageId, languageId, ref buffer, size, arguments);
            }
            else
            {
                notNt = !(Environment.OSVersion.Platform == PlatformID.WinCE);
                if (!notNt)
                {
                    result = PlatformInterop.FormatMessageCe(flags, source, messageId, languageId, ref buffer, size, arguments);
                }
                else
                {
                    message = string.Format("FormatMessage not supported on current operating system ({0}).", Environment.OSVersion.ToString());
                    throw new SystemException(message);
                }
            }
            return result;
        }

        /// <summary>
        /// Turns the current last error code into system message text, or returns an empty string
        /// when no text is produced.
        /// </summary>
        internal static string GetLastErrorMessage()
        {
            // The flags make FormatMessage allocate the text buffer itself and store its address
            // in buffer, which is why buffer is passed by ref and freed afterward.
            int flags = 4864;
            string text = "";
            nint buffer = IntPtr.Zero;
            int length = PlatformInterop.FormatPlatformMessage(flags, IntPtr.Zero, PlatformInterop.GetLastErrorCode(), 0, ref buffer, 0, IntPtr.Zero);
            if (buffer != IntPtr.Zero)
            {
                if (length > 0)
                    text = Marshal.PtrToStringAuto(buffer, length);
                // The allocated buffer is freed even when length is 0, so no native memory stays
                // behind.
                NSSystem.FreeHLocal(ref buffer);
            }
            string result = text;
            return result;
        }

        /// <summary>
        /// Index 0 is empty so that month numbers 1 through 12 can be used as indexes without
        /// subtracting one.
        /// </summary>
        private static string[] MonthNames = new string[]
        {
            "",
            "Jan",
            "Feb",
            "Mar",
            "Apr",
            "May",
            "Jun",
            "Jul",
            "Aug",
            "Sep",
            "Oct",
            "Nov",
            "Dec"
        };
    }
}
