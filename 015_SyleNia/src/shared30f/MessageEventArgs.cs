/*
 * Event arguments that carry a text message, plus static helpers that each forward a single call:
 * stopping a timer, uppercasing a char, looking up an encoding or reading a response status, each
 * ignoring its key parameters.
 */
using System;

using Timer = System.Timers.Timer;
using Encoding = System.Text.Encoding;
using System.Net;

namespace shared30f
{
    internal sealed class MessageEventArgs : EventArgs
    {
        private je.hl storage = new je.hl();

        public MessageEventArgs(string message)
        {
            this.Message = message;
        }

        public string Message
        {
            // Message is held in storage.X, and any non-string value stored there reads back as
            // null.
            get { return storage.X as string; }
            set { storage.X = value as string; }
        }

        internal static void StopTimer<T0>(T0 timer, char key1, char key2) where T0 : Timer
        {
            timer.Stop();
        }

        internal static char ToUpper(char value, short key1, short key2)
        {
            return char.ToUpper(value);
        }

        internal static Encoding GetEncoding<T0>(T0 name, short key1, short key2) where T0 : class
        {
            // The name is cast to string, so a non-string argument throws InvalidCastException.
            return Encoding.GetEncoding((string)(object)name);
        }

        internal static HttpStatusCode GetStatusCode<T0>(T0 response, char key1, char key2) where T0 : HttpWebResponse
        {
            return response.StatusCode;
        }
    }
}
