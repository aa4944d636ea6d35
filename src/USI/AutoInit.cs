namespace NationalInstruments.Skyline.TDMReader.USI
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// AutoInit provides access to initialization of the ni-usi library.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1411:Attribute constructor should not use unnecessary parenthesis", Justification = "Suppressed to enable code analysis ruleset.  Evaluate and potentially fix.")]
    internal class AutoInit : IDisposable
    {
        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoInit"/> class.
        /// </summary>
        protected AutoInit()
        {
            if (!Api.usiInit())
            {
                throw new UsiException("Unable to initialize NI USI library");
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="AutoInit"/> class.
        /// </summary>
        ~AutoInit()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by the <see cref="AutoInit"/> class.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // After an explicit Dispose the finalizer is no longer needed, so suppressing it
            // avoids a second cleanup attempt on the finalizer thread.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by the <see cref="AutoInit"/> class.
        /// </summary>
        /// <param name="disposing">Called by derived types to provide a complete Dispose pattern.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The guard keeps a second Dispose, or a finalizer run after an explicit Dispose, from
            // calling usiCleanup again and unbalancing the init count.
            if (this._disposed)
            {
                return;
            }

            // Cleanup runs on both the disposing and the finalizer path, because the native state
            // is not a managed object and must be released either way.
            Api.usiCleanup();
            this._disposed = true;
        }
    }
}
