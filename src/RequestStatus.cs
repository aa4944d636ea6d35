using System;
using System.Threading;


namespace NationalInstruments.Skyline.TDMReader
{
    /// <summary>
    /// Holds information about the status of a download.
    /// </summary>
	public class RequestStatus : IDisposable
	{
        /// <summary>
        /// Starts at 0 with a maximum of 1, so a waiter blocks until one completion release.
        /// </summary>
        private readonly Semaphore _semaphore = new Semaphore(0, 1);

        /// <summary>
        /// This is true only when the request complete or retrieve callback has occured.
        /// </summary>
		public bool Success { get; set; }

        /// <summary>
        /// True if any progress has occurred at all since last checked.
        /// </summary>
		public bool ProgressOccurred { get; set; }

        /// <summary>
        /// A semaphore underlying the Wait for Complete or Timeout to determine if progress occurring.
        /// </summary>
        public Semaphore RequestComplete => _semaphore;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            _semaphore.Dispose();
        }
    }
}
