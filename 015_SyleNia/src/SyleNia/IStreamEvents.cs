using System;

namespace SyleNia
{
    internal interface IStreamEvents
    {
        event EventHandler<EventArgs> Started;

        event EventHandler<EventArgs> Stopped;

        bool IsRunning { get; }

        bool TryStart();

        bool Start2();

        bool TryStop();
    }
}
