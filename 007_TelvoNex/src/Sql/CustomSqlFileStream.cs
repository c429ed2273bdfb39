/*
 * Wraps another stream and forwards reads, writes, seeks and length changes to it, raising a
 * progress event after each Read or Write and a completion event on dispose. Progress is estimated
 * by counting calls: each Read or Write adds one part, and the total part count is derived once
 * from the length divided by the largest buffer size seen. Length comes from the inner stream
 * unless SetSqlLength supplies a positive value first. Handlers for both events are added and
 * removed with compare-and-swap loops so that concurrent subscriptions do not overwrite each
 * other.
 */
using System;
using System.IO;

namespace TelvoNex.Sql {
    public class CustomSqlFileStream : Stream {

        private CompleteSuccessHandler _completeSuccessEvent;

        public event CompleteSuccessHandler CompleteSuccessEvent {
            // Retries until no other thread replaced the delegate between reading it and storing
            // the combined one; CompareExchange returns the value it found, and the loop ends only
            // when that equals the one combined from.
            add {
                CompleteSuccessHandler expected;
                var completeSuccessEvent = _completeSuccessEvent;
                do {
                    expected = completeSuccessEvent;
                    var updated = (CompleteSuccessHandler) Delegate.Combine(expected, value);
                    completeSuccessEvent = System.Threading.Interlocked.CompareExchange(ref _completeSuccessEvent,
                                                                                        updated, expected);
                } while (completeSuccessEvent != expected);
            }

            remove {
                CompleteSuccessHandler expected;
                var completeSuccessEvent = _completeSuccessEvent;
                do {
                    expected = completeSuccessEvent;
                    var updated = (CompleteSuccessHandler) Delegate.Remove(expected, value);
                    completeSuccessEvent = System.Threading.Interlocked.CompareExchange(ref _completeSuccessEvent,
                                                                                        updated, expected);
                } while (completeSuccessEvent != expected);
            }
        }

        private ProgressHandler _progressHandler;
        private Stream _stream;
        private string _filename;

        public Stream Stream {
            get { return _stream; }
            set { _stream = value; }
        }

        public string FileName {
            get { return _filename; }
            set { _filename = value; }
        }

        public event ProgressHandler ProgressEvent {
            add {
                ProgressHandler expected;
                var progressHandler = _progressHandler;
                do {
                    expected = progressHandler;
                    var updated = (ProgressHandler)Delegate.Combine(expected, value);
                    progressHandler = System.Threading.Interlocked.CompareExchange(ref _progressHandler,
                                                                                        updated, expected);
                } while (progressHandler != expected);
            }

            remove {
                ProgressHandler expected;
                var progressHandler = _progressHandler;
                do {
                    expected = progressHandler;
                    var updated = (ProgressHandler) Delegate.Remove(expected, value);
                    progressHandler = System.Threading.Interlocked.CompareExchange(ref _progressHandler,
                                                                                        updated, expected);
                } while (progressHandler != expected);
            }
        }      

        public CustomSqlFileStream(Stream file, string fileName) {
            Stream = file;
            FileName = fileName;
        }

        private void ReportComplete(bool success) {
            if (_completeSuccessEvent != null)
                _completeSuccessEvent(success);
        }

        /// <summary>
        /// Clamps the percentage to 0..100 before calling handlers, because calls past the cached
        /// part total, such as a final read at end of stream, push the estimate above 100.
        /// </summary>
        private void ReportProgress(int progress, string fileName) {
            if (_progressHandler != null) {
                if (progress < 0) {
                    _progressHandler(0, fileName);
                } else if (progress > 100) {
                    _progressHandler(100, fileName);
                } else {
                    _progressHandler(progress, fileName);
                }
            }
        }

        /// <summary>
        /// Only grows: the setter ignores smaller values, so this holds the largest buffer size
        /// passed to GetProgress.
        /// </summary>
        private int _bufferLength = 0;
        private int BufferLength {
            get { return (_bufferLength); }
            set {
                if (_bufferLength < value) {
                    _bufferLength = value;
                }
            }
        }

        private int CurrentPart { get; set; }
        private int _totalParts = 0;

        /// <summary>
        /// Computed on first use and cached while positive. For example, a length of 10,000 and a
        /// buffer of 4,096 give ceiling(2.44) = 3 parts, and that 3 stays even if a larger buffer
        /// appears later.
        /// </summary>
        private int TotalParts {
            get {
                if (_totalParts > 0) {
                    return (_totalParts);
                } else {
                    _totalParts = (int)Math.Ceiling((double)Length / (double)BufferLength);
                    return (_totalParts);
                }
            }
            set { _totalParts = value; }
        }

        /// <summary>
        /// Counts the call even when bufferLength is 0, then returns 0 without touching
        /// BufferLength. With 3 parts, the third call gives ceiling(300 / 3) = 100.
        /// </summary>
        private int GetProgress(int bufferLength) {
            CurrentPart++;
            if (bufferLength == 0)
                return 0;
            BufferLength = bufferLength;
            var progress = (int)Math.Ceiling((CurrentPart * 100.0) / TotalParts);
            return (progress);
        }

        public override bool CanRead {
            get { return (Stream.CanRead); }
        }

        public override bool CanSeek {
            get { return (Stream.CanSeek); }
        }

        public override bool CanWrite {
            get { return (Stream.CanWrite); }
        }

        public override void Flush() {
            Stream.Flush();
        }

        private long _length = 0;

        /// <summary>
        /// Cached only when positive, so a zero length is fetched again from the inner stream on
        /// every access.
        /// </summary>
        public override long Length {
            get {
                if (_length > 0) {
                    return (_length);
                } else {
                    _length = Stream.Length;
                    return (_length);
                }
            }
        }

        /// <summary>
        /// Replaces the length used for the part total; it only affects TotalParts if set before
        /// that value is first computed and cached.
        /// </summary>
        public void SetSqlLength(long length) {
            _length = length;
        }

        public override long Position {
            get { return (Stream.Position); }
            set { Stream.Position = value; }
        }

        /// <summary>
        /// Progress is based on the array's size, not count or bytes returned, so a short or empty
        /// read still advances one full part.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count) {
            var value = Stream.Read(buffer, offset, count);
            ReportProgress(GetProgress(buffer.Length), FileName);
            return (value);
        }

        /// <summary>
        /// Seeking leaves the part counter unchanged, so progress reflects the number of calls, not
        /// the position.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin) {
            var value = Stream.Seek(offset, origin);
            return (value);
        }

        public override void SetLength(long value) {
            Stream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count) {
            Stream.Write(buffer, offset, count);
            ReportProgress(GetProgress(buffer.Length), FileName);
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // Success means the counter equals the total or one more, allowing one trailing
                // end-of-stream read, and the length is non-zero. For example, 3 parts with 4
                // reads gives CurrentPart 4, which equals TotalParts + 1, so the result is true.
                ReportComplete((TotalParts == (CurrentPart - 1) || TotalParts == CurrentPart) && Length != 0);
                Stream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
