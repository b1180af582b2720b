/*
 * Thin wrappers over Monitor to wake all waiters or wait with a timeout; callers must hold the
 * lock.
 */
using System;
using System.Threading;
using MelmeTro;
namespace MelmeTro.As2Ops {
sealed class CPlatform
{
    public static void NotifyAll(Object syncObj) {
        Monitor.PulseAll(syncObj);
    }

    public static void Wait(Object syncObj, int timeout) {
        Monitor.Wait(syncObj, timeout);
    }

}
}
