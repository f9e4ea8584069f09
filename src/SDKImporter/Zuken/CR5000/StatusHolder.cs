/*
 * Turns builder progress events into increments of a host status bar, which it opens with 100
 * units when constructed.
 */
using PCB;
using SDKImporter.Common;
using StrUtils = SDKImporter.Common.Utils;


namespace SDKImporter.Zuken.CR5000
{
    class StatusHolder
    {
        private IHandler_Status statusHandler;

        private int lastPercent = 0;

        public StatusHolder(IHandler_Status statusHandler)
        {
            this.statusHandler = statusHandler;
            this.statusHandler.PercentBegin(100);
        }

        public void ProgressHandler(object sender, ProgressEventArgs e)
        {
            // Only the gain since the last event is added: 40 of 160 nodes gives 25, then 60 gives
            // 37, adding 12.
            int percent = (int)((float)e.TotalProgressed / e.TotalCount * 100);
            int stepPercent = percent - lastPercent;
            if (stepPercent > 0)
            {
                statusHandler.PercentInc(stepPercent);
                lastPercent = percent; 
            }
        }        
    }
}
