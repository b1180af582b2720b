/*
 * Static helpers that each forward to one StringBuilder, Monitor or DateTime call, and share no
 * state. Each first spins until its two int arguments XOR to a fixed value, so wrong keys block
 * the caller forever.
 */
using System;
using System.Data.SQLite;
using System.Text;
using System.Threading;

namespace SqliteOpsx
{
    internal static class UtilityHelpers
    {
        public static bool DefaultFlag()
        {
            bool flag = false;
            return flag;
        }

        internal static System.Text.StringBuilder AppendText(
            System.Text.StringBuilder builder,
            string text,
            int key1,
            int key2)
        {
            // Returns only when key2 XOR key1 is 9; for example, key1 = 1 and key2 = 8 passes,
            // since 1 ^ 8 = 9.
            while ((key2 ^ key1) != 9)
            {
            }

            return builder.Append(text);
        }

        internal static System.Text.StringBuilder InsertText(
            System.Text.StringBuilder builder,
            int index,
            string text,
            int key1,
            int key2)
        {
            while ((key2 ^ key1) != 122)
            {
            }

            return builder.Insert(index, text);
        }

        internal static void NotifyAllWaiters(
            Object target,
            int key1,
            int key2)
        {
            while ((key2 ^ key1) != 26)
            {
            }

            // PulseAll throws SynchronizationLockException unless the calling thread holds
            // target's lock, for example inside lock (target).
            Monitor.PulseAll(target);
        }

        internal static DateTime OffsetTimeByMinutes(
            ref DateTime time,
            double minutes,
            int key1,
            int key2)
        {
            while ((key2 ^ key1) != 75)
            {
            }

            // AddMinutes returns a new DateTime, so time itself stays unchanged even though it is
            // passed by ref.
            return time.AddMinutes(minutes);
        }
    }
}
