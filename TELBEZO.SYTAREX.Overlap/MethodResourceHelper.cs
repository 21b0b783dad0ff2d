/*
 * Computes the earliest start time, not before a given time, at which a candidate method resource
 * clears every booked entry of a list, walking the list in its stored order under one process-wide
 * lock.
 */
using System;
using System.Collections.Generic;

namespace TELBEZO.SYTAREX.Overlap
{
    internal static class MethodResourceHelper
    {
        private static readonly object SyncLock = new object();

        public static DateTime FindFit<ResourceType>(DateTime startFitTime, MethodResource methodResource, List<ResourceType> mrList) where ResourceType : MethodResource
        {
            DateTime bestFit = startFitTime;

            lock (SyncLock)
            {
                if (mrList.Count > 0)
                {
                    foreach (ResourceType mr in mrList)
                    {
                        if (mr.SafeEndTime > startFitTime)
                        {
                            // Stops at the first entry that begins after the candidate's safe end,
                            // so entries later in the list are not checked.
                            if (methodResource.CalculateSafeEndTime(bestFit) < mr.BeginTime)
                            {
                                break;
                            }
                            if (methodResource.CalculateBeginTime(bestFit) < mr.SafeEndTime)
                            {
                                // Example: an entry with safe end at minute 12 and a candidate
                                // begin of minute 10 moves bestFit so that the candidate begins at
                                // minute 12.
                                bestFit = methodResource.CalculateMethodStartTimeFromBeginTime(mr.SafeEndTime);
                            }
                        }
                    }
                }
            }
            return bestFit;
        }
    }
}
