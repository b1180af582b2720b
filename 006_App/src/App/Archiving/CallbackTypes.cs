/*
 * Declares the delegate types used as callbacks here: notifiers that return nothing, and handlers
 * that take CallbackTypes.fh, fw, gb, jf or plain objects and return an int or a new object.
 */
namespace App.Archiving
{
	internal partial class CallbackTypes
	{
		public delegate void ErrorReporter(object sender, CallbackTypes.gx source, int code, string message);

		public delegate int ReadCounter(CallbackTypes.fh stream);

		public delegate int BlockReader(CallbackTypes.fh stream, byte[] buffer, int count, long offset);

		public delegate int SeekHandler(CallbackTypes.fh stream, int origin);

		/// <summary>
		/// The name is passed by reference, so the callback can replace the caller's string.
		/// </summary>
		public delegate void NameResolver(ref string name);

		public delegate int WriteCounter(CallbackTypes.fh stream, int count);

		public delegate void StatusNotifier(object sender, string message, long value);

		public delegate int PositionSetter(CallbackTypes.fh stream, long position);

		public delegate void FieldNotifier(object sender, int index, string name, string value, string type, string extra);

		public delegate int ValueGetter(CallbackTypes.fw record);

		public delegate void RecordWriter(CallbackTypes.fw record, CallbackTypes.gb block, bool flush);

		public delegate CallbackTypes.gb RecordFactory(CallbackTypes.fw record, uint id, int size);

		public delegate void ObjectCloser(object target);

		/// <summary>
		/// The entry is passed by reference, so the callback can fill or replace the caller's
		/// CallbackTypes.ib value.
		/// </summary>
		public delegate int EntryReader(CallbackTypes.jf source, ref CallbackTypes.ib entry);

		public delegate void LengthSetter(CallbackTypes.fw record, int length);

		/// <summary>
		/// The record is passed by reference, so the callback can swap the caller's record or set
		/// it to null.
		/// </summary>
		public delegate void ResetHandler(ref CallbackTypes.fw record);

		public delegate void TimeSetter(CallbackTypes.fw record, uint time);

		public delegate int CountGetter(object target);

		public delegate void RangeWriter(CallbackTypes.fw record, CallbackTypes.gb block, uint start, uint end);

		public delegate int EntryMatcher(CallbackTypes.jf source, CallbackTypes.iq criteria);

		public delegate CallbackTypes.fw RecordLoader(int index, bool create);

		public delegate int ItemCounter(object target, int count);

		public delegate int ItemComparer(object target, long position, object left, object right);
	}
}
