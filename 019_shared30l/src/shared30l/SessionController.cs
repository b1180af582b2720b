/*
 * Holds cipher-suite session state and a capacity-bounded cache of byte entries. Envelope keeps a
 * suite body, a sequence value, a ready flag and a running counter. ResultCache files each
 * CacheEntry under the hex form of its data, inside a lock. Stale entries are dropped when looked
 * up, and stale and oldest entries are pruned once the count exceeds capacity.
 */
using System;
using System.Collections;

using System.Web;
using System.Text;

namespace shared30l
{
	internal sealed class Envelope {
		public void SetBodyFromCode(int code) {
			Body = CipherSuite.FindById( code );
		}

		public void SetBody(CipherSuite suite) {
			Body = suite.Clone();
		}

		public int GetSequence() {
			return sequence;
		}
		
		public void SetSequence(int value) {
			sequence = value;
		}

		public void Reset() {
			// After Reset, the next NextCounter call returns 0.
			ready = true;
			counter = 0;
		}


		public bool IsReady() {
			return ready;
		}

		public long NextCounter() {
			// Post-increment returns the current value and then advances it, so successive calls
			// give 0, 1, 2 and so on.
			return counter++;
		}

		/// <summary>
		/// Body must be set first through SetBody or SetBodyFromCode, or this call throws
		/// NullReferenceException.
		/// </summary>
		public void WriteBody(byte[] macKey) {
			Body.SetMacKey( macKey );
		}

		public void WriteSigned(byte[] first, byte[] second) {
			Body.SetKeys( first, second );
		}

		internal static System.Text.StringBuilder
		AppendTo( System.Text.StringBuilder builder, object value, int o, int w ) {
			return builder.Append( value );
		}

		public CipherSuite 		Body;

		private bool			ready		= false;
		private long			counter		= 0;
		private int				sequence;

	}

	internal sealed class CacheEntry {
		public CacheEntry(byte[] data, byte[] hash) {
			this.data		= data;
			this.hash		= hash;
			created			= BufferCopier.nU();
		}

		public byte[] 		GetData() { return data; }

		public byte[] 		GetHash() { return hash; }

		public void 		SetPattern(string value) { pattern = value; }

		public bool Matches(string value) {
			// A null value returns false without running the pattern check.
			return value == null ? false : StringChecks.p( value, pattern, 63, 92 );
		}

		public string 		GetKey() { return ArraySlicer.rN( ContentCodec.EncodeHexBytes(data, true) ); }		// hex encode bytes

		/// <summary>
		/// Null or empty data always counts as stale, whatever the stamp taken at construction.
		/// </summary>
		public bool 		IsFresh() { return data != null && data.Length != 0 && BufferCopier.nU() < created + Lifetime; }

		/// <summary>
		/// A null argument gives true, so any entry beats the null that RemoveExpired starts with
		/// as its oldest.
		/// </summary>
		public bool IsOlderThan( CacheEntry other ) { return other == null ? true : created < other.created; }

		private byte[] 		data, hash;
		private long 		created;
		private string 		pattern;

		public static long 	Lifetime		= 36000000;
		public static string ComputeKey( byte[] bytes ) {
			return ArraySlicer.rN( ContentCodec.EncodeHexBytes( bytes, true ) );		// convert byte[] into string using hex encoding
		}

		/// <summary>
		/// Unequal lengths return false before any byte is compared.
		/// </summary>
		public bool DataEquals( byte[] bytes ) {
			if( bytes.Length != data.Length )
				return false;
			for( int i = 0; i < bytes.Length; ++i )
				if( bytes[i] != data[i] )
					return false;
			return true;
		}
	}

	internal sealed class ResultCache {
		public const int DefaultCapacity		= 200;

		public int GetCapacity() { return capacity; }

		public void SetCapacity( int value ) { capacity = value; }

		/// <summary>
		/// An entry whose data gives the same key replaces the previous one. Pruning starts only
		/// once the count goes over capacity, for example at the 201st key with the default of 200.
		/// </summary>
		public void Store( CacheEntry w/*entry*/ ) {
			lock( syncRoot ) {

				NetworkHelper.SetDictionaryValue( entries, w.GetKey(), w );

				//if session entry limit has been exceeded, cull expired and oldest entries
				if( NetworkHelper.GetCount( entries ) > capacity )
					RemoveExpired();
			}
		}

		public CacheEntry Find( byte[] data ) {
			CacheEntry entry;
			lock( syncRoot ) {
				// The key is built the same way as in GetKey, so it matches the key used by Store.
				entry = (CacheEntry)NetworkHelper.GetDictionaryValue( entries, CacheEntry.ComputeKey(data) /*make string key*/ );
				if( entry != null && !entry.IsFresh() ) {	//if expired, remove
					NetworkHelper.SetDictionaryValue( entries, CacheEntry.ComputeKey(data) /*make string key*/, null );
					entry = null;
				}
			}
			return entry;
		}

		/// <summary>
		/// Runs under the caller's lock in Store. Expired keys are collected during the pass and
		/// removed afterward, not while enumerating. The oldest entry is removed even if it is
		/// still fresh, so each prune of a non-empty map frees at least one slot.
		/// </summary>
		private void RemoveExpired() {	//remove expired entries
			CacheEntry oldest = null;
			System.Collections.IEnumerator keys 
				= NetworkHelper.GetKeyEnumerator( entries );
			StringList		expired		= new StringList();

			while( keys.MoveNext() ) {
				string 		key		= (string)keys.Current;
				CacheEntry	entry	= (CacheEntry)NetworkHelper.GetDictionaryValue( entries, key );

				if( !entry.IsFresh() ) {
					Asn1Object.AddOrIndexOf( expired, key, 814, 802 );			// add to list of expired
				}

				if( entry.IsOlderThan( oldest ) ) {
					oldest		= entry;										// track the oldest entry
				}
			}

			//remove oldest entry from cache if limit has been reached
			if( oldest != null )
				NetworkHelper.SetDictionaryValue( entries, oldest.GetKey(), null );

			for( int i = 0; i < expired.nU(); ++i )
				NetworkHelper.SetDictionaryValue( entries, (string)expired.N(i), null );
		}

		private AttributeMap 	entries		= new AttributeMap();
		private object 			syncRoot	= new object();
		private int 			capacity	= DefaultCapacity;		//default entry limit

		/// <summary>
		/// The b and o arguments are ignored.
		/// </summary>
		internal static string ExceptionMessage( System.Exception exception, int b, int o ) {
			return exception.Message;
		}

		internal static int HashOf( object value, int b, int o ) {
			return value.GetHashCode();
		}
	}
}
