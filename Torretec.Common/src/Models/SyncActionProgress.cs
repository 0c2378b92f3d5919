/*
 * Tracks sync progress as per-Guid counts of total and completed actions, summing each dictionary
 * and deriving a whole-number percentage from the two sums.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torretec.Common.Models
{
    public class SyncActionProgress
    {
        public Dictionary<Guid, int> TotalSyncActions { get; set; } = new Dictionary<Guid, int>();
        public Dictionary<Guid, int> CompleteSyncActions { get; set; } = new Dictionary<Guid, int>();

        public int CurrentCount
        {
            get
            {
                if (CompleteSyncActions == null) return 0;
                // A null dictionary counts as 0; ToList takes a snapshot of the entries before
                // summing them.
                return CompleteSyncActions.ToList().Sum(o => o.Value);
            }
        }
            

        public int TotalCount
        {
            get
            {
                if (TotalSyncActions == null) return 0;
                return TotalSyncActions.ToList().Sum(o => o.Value);
            }
        }

        public int Perc
        {
            get
            {
                if (TotalCount == 0) return 0;
                // Integer division truncates the result, so 2 of 3 actions gives 200 / 3 = 66, not
                // 67.
                return (CurrentCount * 100 / TotalCount);
            }
        }
        public bool SyncInProgress { get; set; }
        public string Type { get; set; }
    }
}
