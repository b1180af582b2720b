/*
 * Declares a failure callback with code and text and a retry callback with the attempt number.
 */
using System;
namespace SFTPConnector10U {
    public interface IRetryPolicy
    {
        void OnFailure(int code, String text);

        void OnRetry(int attempt);
    }
}
