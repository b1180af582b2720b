/*
 * Passes every byte written to a target stream and a cache stream in parallel. With
 * ignoreCacheErrors true, the default, a failing cache write is logged and the cache stream
 * dropped, so later writes go only to the target and the response continues. ToArray2 closes just
 * the cache side. Close closes both and nulls them, so a second Close does nothing.
 */
using MelmeTro;
using System;

namespace App.Metadata {
    internal sealed class CacheTeeStream: OutputStreamWrapper {
        private RequestContext context = null;
        /// <summary>
        /// When false, an exception from the cache stream reaches the writer after the target has
        /// already received the data.
        /// </summary>
        public bool ignoreCacheErrors = true;
        private OutputStreamWrapper target = null;
        private OutputStreamWrapper cacheStream = null;

        public CacheTeeStream(OutputStreamWrapper target, OutputStreamWrapper cacheStream, RequestContext context) {
            this.target = target;
            this.cacheStream = cacheStream;
            this.context = context;
        }

        public override void Close() {
            bool noTarget = this.target == null;
            if (!noTarget) {
                this.target.Close ();
                this.target = null;
            }
            bool noCache = this.cacheStream == null;
            if (!noCache) {
                this.cacheStream.Close ();
                this.cacheStream = null;
            }
        }

        /// <summary>
        /// Declared with new, so it runs only when called through a CacheTeeStream reference; it
        /// returns nothing and just ends the cache side of the tee.
        /// </summary>
        public new void ToArray2() {
            bool noCache = this.cacheStream == null;
            if (!noCache) {
                this.cacheStream.Close ();
                this.cacheStream = null;
            }
        }

        public override void Flush() {
            bool noTarget = this.target == null;
            if (!noTarget) {
                this.target.Flush ();
            }
            bool noCache = this.cacheStream == null;
            if (!noCache) {
                this.cacheStream.Flush ();
            }
        }

        /// <summary>
        /// The target is written first, so the response still receives the data when the cache
        /// write throws.
        /// </summary>
        public override void Write(byte[] data) {
            bool noTarget = this.target == null;
            if (!noTarget) {
                this.target.Write (data);
            }
            bool noCache = this.cacheStream == null;
            if (!noCache) {
                bool ignoreErrors = this.ignoreCacheErrors;
                if (!ignoreErrors) {
                    this.cacheStream.Write (data);
                } else {
                    try {
                        this.cacheStream.Write (data);
                    } catch (System.Exception ex) {
                        this.context.cacheStore.LogError ("Could not write to cache stream.", ex);
                        this.cacheStream = null;
                    }
                }
            }
        }

        public override void Write(int value) {
            bool noTarget = this.target == null;
            if (!noTarget) {
                this.target.Write (value);
            }
            bool noCache = this.cacheStream == null;
            if (!noCache) {
                bool ignoreErrors = this.ignoreCacheErrors;
                if (!ignoreErrors) {
                    this.cacheStream.Write (value);
                } else {
                    try {
                        this.cacheStream.Write (value);
                    } catch (System.Exception ex) {
                        this.context.cacheStore.LogError ("Could not write to cache stream.", ex);
                        this.cacheStream = null;
                    }
                }
            }
        }
    }
}
