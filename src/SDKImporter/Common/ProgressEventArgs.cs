/*
 * Carries the total and completed counts of a long operation to progress handlers; Cancel is the
 * only property a handler can change, and it starts false.
 */
using System;

namespace SDKImporter.Common
{
    class ProgressEventArgs : EventArgs
    {
        public long TotalCount { get; private set; }
        public long TotalProgressed { get; private set; }
        public bool Cancel { get; set; }

        public ProgressEventArgs(long totalCount, long totalProgressed)
        {
            TotalCount = totalCount;
            TotalProgressed = totalProgressed;

            Cancel = false;
        }
    }

    delegate void ProgressDelegate(object sender, ProgressEventArgs e);
}
