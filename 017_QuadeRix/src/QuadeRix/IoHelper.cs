/*
 * Groups small IO helpers: SessionData carries an error sink, a content parser and a byte buffer
 * together, and CloseStream and CountQueue wrap Stream.Close and Queue.Count, with key and check
 * parameters that neither method reads.
 */
namespace QuadeRix {

    using System;
    using System.Collections;
    using System.IO;

    internal sealed class IoHelper {

        internal sealed class SessionData {

            internal IFileErrorSink Target;

            internal ContentInfoParser Context;

            internal byte[] Buffer;
        }

        internal const int OptionNone = 0;

        internal const int OptionDefault = 1;

        internal static void CloseStream<T0>(T0 stream, char key, short check)
            where T0: System.IO.Stream {
            stream.Close();
        }

        internal static int CountQueue<T0>(T0 queue, int key, short check)
            where T0: System.Collections.Queue {
            return queue.Count;
        }
    }
}
