using System;
using System.Diagnostics;

namespace Sydavan.Client
{
    /// <summary>
    /// The PerfCounters class manages performance counters.
    /// </summary>
    /// <remarks>If the performance counters cannot be created, counting is silently skipped.</remarks>
    internal class PerfCounters
    {
        private String _categoryName;
        private String _instanceName;
        private bool _initializationSucceeded;

        PerformanceCounter reads;
        PerformanceCounter creates;
        PerformanceCounter updates;
        PerformanceCounter deletes;
        PerformanceCounter bytesRead;
        PerformanceCounter bytesReadBase;
        PerformanceCounter bytesWritten;
        PerformanceCounter bytesWrittenBase;

        /// <summary>
        /// Constructs a PerfCounters instance
        /// </summary>
        internal PerfCounters()
        {
            // Any failure while creating the counters (missing category, lack of permission) turns
            // counting into a no-op instead of failing construction of the client.
            try
            {
                this._categoryName = DAStringResources.PM_Category;
                this._instanceName = ""; // using the "nothing specified" instance

                InitializeComponent();
                this._initializationSucceeded = true;
            }
            catch (Exception)
            {
                _initializationSucceeded = false;
            }
        }

        /// <summary>
        /// Gets the instance name.
        /// </summary>
        internal String InstanceName
        {
            get { return _instanceName; }
        }

        /// <summary>
        /// Gets the category name.
        /// </summary>
        internal String CategoryName
        {
            get { return _categoryName; }
        }

        /// <summary>
        /// Track a create.
        /// </summary>
        /// <param name="byteCount">The number of bytes associated with the create.</param>
        internal void CountCreate(int byteCount)
        {
            if (_initializationSucceeded)
            {
                creates.Increment();
                // The base counter is stepped once per operation while the byte counter gets the
                // size, so a rate or average counter can work out bytes per operation. For
                // example, creates of 100 and 300 bytes give 400 over 2, which is 200.
                bytesWrittenBase.Increment();
                bytesWritten.IncrementBy(byteCount);
            }
        }

        /// <summary>
        /// Track a read.
        /// </summary>
        /// <param name="byteCount">The number of bytes associated with the read</param>
        internal void CountRead(int byteCount)
        {
            if (_initializationSucceeded)
            {
                reads.Increment();
                bytesReadBase.Increment();
                bytesRead.IncrementBy(byteCount);
            }
        }

        /// <summary>
        /// Track an update.
        /// </summary>
        /// <param name="byteCount">The number of bytes associated with the update.</param>
        internal void CountUpdate(int byteCount)
        {
            if (_initializationSucceeded)
            {
                updates.Increment();
                bytesWrittenBase.Increment();
                bytesWritten.IncrementBy(byteCount);
            }
        }

        /// <summary>
        /// Track a delete.
        /// </summary>
        internal void CountDelete()
        {
            if (_initializationSucceeded)
            {
                deletes.Increment();
            }
        }

        /// <summary>
        /// Initializes performance counters.
        /// </summary>
        private void InitializeComponent()
        {
            this.reads = new PerformanceCounter(this.CategoryName, DAStringResources.PM_Reads, this.InstanceName, false);
            this.creates = new PerformanceCounter(this.CategoryName, DAStringResources.PM_Creates, this.InstanceName, false);
            this.updates = new PerformanceCounter(this.CategoryName, DAStringResources.PM_Updates, this.InstanceName, false);
            this.deletes = new PerformanceCounter(this.CategoryName, DAStringResources.PM_Deletes, this.InstanceName, false);
            this.bytesRead = new PerformanceCounter(this.CategoryName, DAStringResources.PM_BytesRead, this.InstanceName, false);
            this.bytesReadBase = new PerformanceCounter(this.CategoryName, DAStringResources.PM_BytesReadBase, this.InstanceName, false);
            this.bytesWritten = new PerformanceCounter(this.CategoryName, DAStringResources.PM_BytesWritten, this.InstanceName, false);
            this.bytesWrittenBase = new PerformanceCounter(this.CategoryName, DAStringResources.PM_BytesWrittenBase, this.InstanceName, false);
        }
    }
}
