using System;
using System.Threading;

namespace FormulaEngine
{

	/// <summary>This class implement system utilities for platform independent
    /// synchronization mechanisms.
    /// 
    /// </summary>
    sealed class SystemUtil
    {
        #region Implemented ArrayCopy Method
        /// <summary> Copies an array from the specified source array, 
        /// beginning at the specified position, to the specified position of the destination array.
        /// 
        /// </summary>
        /// <param name="source">The source array.
        /// </param>
        /// <param name="sourceIndex">Start position in the source array.
        /// </param>
        /// <param name="destination">The destination array.
        /// </param>
        /// <param name="destinationIndex">Start position in the destination array.
        /// </param>
        /// <param name="length"> Number of array elements to copy.
        /// </param>
        public static void CopyBytes(byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int length)
        {
            // Array.Copy throws on out-of-range indices, so callers must clamp first, as SubArray
            // does.
            Array.Copy(source, sourceIndex, destination, destinationIndex, length);
        }
        #endregion

        #region implemented Monitor.PulseAll Method
        /// <summary> Notifies all threads waiting for the specified object.
        /// 
        /// </summary>
        /// <param name="target">The object to signal.
        /// </param>
        public static void PulseAll(object target)
        {
            // Monitor requires the caller to hold the lock on target, otherwise
            // SynchronizationLockException is thrown.
            System.Threading.Monitor.PulseAll(target);
        }
        #endregion

        #region implemented Monitor.Wait Method
        /// <summary>Releases the lock on an object and blocks the current thread until
        /// it reacquires the lock.
        /// 
        /// 
        /// </summary>
        /// <param name="target">The object on which to wait.
        /// </param>
        /// <param name="timeout">The number of milliseconds to wait before timing out.
        /// </param>
        public static void WaitMonitor(object target, int timeout)
        {
            // This returns after the timeout even without a pulse. The lock is held again on
            // return.
            System.Threading.Monitor.Wait(target, timeout);
        }
        #endregion
        #region Implemented 'Dictionary' methods

        /// <summary> Fetches the content of the 'Dictionary'
        /// 
        /// </summary>
        /// <param name="dictionary">The Dictionary
        /// </param>
        /// <param name="key">The Object
        /// </param>
        /// <returns> An Object
        /// </returns>
        public static object GetDictionaryValue(System.Collections.IDictionary dictionary, object key)
        {
            // For Hashtable, a missing key yields null, not an exception.
            object value = dictionary[key];
            return value;
        }


        /// <summary>Adds an element with the provided key and value to the 'Dictionary'
        /// 
        /// </summary>
        /// <param name="dictionary">The Dictionary
        /// </param>
        /// <param name="key">The Key(Object) of the item to add
        /// 
        /// </param>
        /// <param name="value">The Value(Object) of the item to add
        /// </param>
        public static void SetDictionaryValue(System.Collections.IDictionary dictionary, object key, object value)
        {
            // The indexer adds or replaces, so a duplicate key overwrites the old value.
            dictionary[key] = value;
        }
        #endregion
    }
}
