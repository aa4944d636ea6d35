using System;
using System.IO;
using System.Linq;
using System.Threading;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Interfaces;

namespace NationalInstruments.Skyline.TDMReader
{
    public class LocalFileCacheCleaner : IDisposable
    {
        /// <summary>
        /// 1024^3 bytes; sizes are tracked as double gigabytes.
        /// </summary>
        private readonly double OneGig = Math.Pow(1024, 3);
        private readonly AutoResetEvent _event = new AutoResetEvent(false);
        private Thread _thread;
        private bool _shutdown;
        private double _gigsAddedSinceLastCleanup;
        private double _gigsAtLastCleanup;
        private ITraceLogger _traceLogger;
        private TracePoint _tracePoint;

        public int MaxGigabytes { get; set; } = 10;

        /// <summary>
        /// Once cleanup starts it deletes down to below this, 8 GB by default, giving a 2 GB margin
        /// under MaxGigabytes.
        /// </summary>
        public int StopDeletingGigabytes { get; set; } = 8;

        public LocalFileCacheCleaner(string folder, ITraceLogger traceLogger)
        {
            CacheFolder = folder;
            _traceLogger = traceLogger;
            _tracePoint = _traceLogger.MakeTracePoint("LocalFileCacheCleaner");
        }

        private string CacheFolder { get; set; }

        public void Cleanup()
        {
            // Only one background thread is ever started; later calls just signal it.
            lock (this)
            {
                if (_thread == null)
                {
                    _thread = new Thread(BackgroundCleanupLoop);
                    _thread.Start();
                }
            }
            _traceLogger.Log(_tracePoint, "Initiating background local file cache cleanup on: " + CacheFolder);
            // The AutoResetEvent merges several signals into one pending cleanup.
            _event.Set();
        }

        private void BackgroundCleanupLoop()
        {
            // WaitOne returns true always here; the loop only ends through _shutdown or Abort.
            while (_event.WaitOne())
            {
                if (_shutdown)
                {
                    break;
                }

                DoBackgroundCleanup();
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void DoBackgroundCleanup()
        {
            _traceLogger.Log(_tracePoint, "Starting local file cache cleanup in background on: " + CacheFolder);

            var di = new DirectoryInfo(CacheFolder);

            var files = di.EnumerateFiles("*.*", SearchOption.AllDirectories).ToList();
            // Sum of all file sizes in bytes, subfolders included.
            var currentSize = files.Select(x => x.Length).Sum();

            try
            {
                if (currentSize < MaxGigabytes * OneGig)
                {
                    _traceLogger.Log(_tracePoint, "No reason to clean: currentSize: " + currentSize + ", max allowed: " + (MaxGigabytes * OneGig));
                    return;
                }

                // Least recently accessed first, and among equal times the smaller file first.
                files.Sort(ComparerAccessTimeThenLength);

                var sizeLimit = (long)(StopDeletingGigabytes * OneGig);
                foreach (var file in files)
                {
                    try
                    {
                        // Files that cannot be deleted, for example while open, are skipped and
                        // their size still counts.
                        File.Delete(file.FullName);
                        currentSize -= file.Length;
                        if (currentSize < sizeLimit)
                        {
                            break;
                        }
                    }
                    catch
                    { }
                }
                _traceLogger.Log(_tracePoint, "Done cleaning: " + currentSize + ", max allowed: " + (MaxGigabytes * OneGig) + ", clean to: " + sizeLimit);
            }
            finally
            {
                // An add file may happen anytime after this...but we don't lock to check for that here because the lock
                // has to happen around the deletes for clean up.
                // Worked examples with caveats:
                // 1. Keep in mind a one time example has to include the file add when it reset gigsAtLastCleanup--it cannot be exactly the file size
                // 2. On the other hand, something may sneak in after the later add lock above, in which case another clean up will happen anyways, and we won't know the
                //    difference so we will double count here. That's ok, since this double counting is a conservative approximation. Cleanup doesn't trigger too early, only
                //    too late.
                // (1GBAtLastCleanup=1,1GBAddedSinceCleanup=0): AddFile(1MB) => (1GBAtLastCleanup=1,1.001GBAddedSinceCleanup=1.001) (i.e. No cleanup, gigs :~1.001)
                // (1GBAtLastCleanup=1,1GBAddedSinceCleanup=0): AddFile(1GB) => (1GBAtLastCleanup=1,  2GBAddedSinceCleanup=2)     (i.e. cleanup started, gigs: ~2)
                // (1.001GBAtLastCleanup=1.001,1.001GBAddedSinceCleanup=1.001): DoCleanup(2GB) => (1.001AtLastCleanup=1.001,1.001GBAddedSinceCleanup=0) (i.e. gigs ~1.001)

                // The case in which we have a spurious clean up is something like:

                // (1.0GBAtLastCleanup=1,1GBAddedSinceCleanup=0,allowed=1gig): AddFile(1gig) => (1GBAtLastCleanup=1,  2GBAddedSinceCleanup=2,startCleanup1)     (i.e. cleanup started, gigs: ~2, cleanup1)
                // (1.0GBAtLastCleanup=1,1GBAddedSinceCleanup=0,allowed=1gig): AddFile(1gig) => (1GBAtLastCleanup=1,  2GBAddedSinceCleanup=2,startCleanup2)     (i.e. cleanup started, gigs: ~2, cleanup2)
                // (1GBAtLastCleanup=1,1GBAddedSinceCleanup=0): DoCleanup1(ZEROGB DUE TO RACE SUPERDUPER FAST!!! or too SLOW...who knows.) => (ZERO/.5GBAtLastCleanup=ZERO/.5,0GBAddedSinceCleanup=0) (i.e. gigs ~ZERO/0.5)
                // FAST RACE CASE SPURIOUS CLEANUP2: (ZERO/.5GBAtLastCleanup=1,1GBAddedSinceCleanup=0): DoCleanup1(ZEROGB!!) => (ZERO/.5GBAtLastCleanup=ZERO/.5,0GBAddedSinceCleanup=0) (i.e. gigs ~ZERO/.5) (because racing issue)
                // SLOW RACE CASE SPURIOUS CLEANUP2: (ZERO/.5GBAtLastCleanup=ZERO/.5,1GBAddedSinceCleanup=0): AddFile(1gig) => (1GBAtLastCleanup=1,  2GBAddedSinceCleanup=2,startCleanup2)     (i.e. cleanup started, gigs: ~2, cleanup doing cleanup now / or it is done and we will have a spurious cleanup)

                lock (this)
                {
                    // Runs even on the early return, so the estimate is reset to the real size
                    // after each scan.
                    _gigsAtLastCleanup = currentSize / OneGig;
                    _gigsAddedSinceLastCleanup = 0;
                }
            }
        }

        private int ComparerAccessTimeThenLength(FileInfo x, FileInfo y)
        {
            var n = x.LastAccessTimeUtc.CompareTo(y.LastAccessTimeUtc);
            if (n != 0)
            {
                return n;
            }

            return x.Length.CompareTo(y.Length);
        }

        public void AddFile(string file)
        {
            var cleanup = false;
            var fi = new FileInfo(file);
            double totalGigs = 0;
            lock (this)
            {
                // Adds the new file's size in gigabytes, e.g. 512 MB adds 0.5; with 9.6 at last
                // cleanup this gives 10.1 > 10 and starts a cleanup.
                _gigsAddedSinceLastCleanup += fi.Length / OneGig;
                totalGigs = _gigsAtLastCleanup + _gigsAddedSinceLastCleanup;
            }
            if (totalGigs > MaxGigabytes)
            {
                cleanup = true;
            }
            if (cleanup)
            {
                Cleanup();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag is set before signalling so the loop sees it and exits instead of cleaning.
            _shutdown = true;
            _event.Set();
            // Thread.Abort is used when the thread is mid-cleanup; works on .NET Framework.
            _thread?.Abort();
            _event.Dispose();
        }
    }
}
