/*
 * Tracks transfer speed from a growing list of byte-progress samples. Each UpdateSpeed call
 * appends a sample, moves the start of a rolling window of about five seconds forward, and then
 * recomputes the current speed over that window, the average speed since the start, and the
 * estimated time remaining. The window start index only moves forward, so each search resumes
 * where the last one stopped. Samples are expected in increasing elapsed time.
 */
using System.Collections.Generic;
using System.Linq;
using IBusinessLogic.Entities.Progress;
using IBusinessLogic.Entities.Speed;
using Sentry;

namespace ExecutionLogic.Process
{
    public class Speed : ISpeed
    {
        const int SPEEDINTERVAL = 5;                                    // Speed interval in seconds
        private long m_TotalBytesToProcess;                             // Total number of bytes to process
        /// <summary>
        /// Index into DataPoints of the first sample in the rolling window.
        /// </summary>
        private int m_IndexOfRollingInterval;
        
        public long Currentspeed { get; private set; }
        public long AverageSpeed { get; private set; }
        public System.TimeSpan ExpectedTimeRemaining { get; private set; }

        public List<ByteProgress> DataPoints { get; private set; }

        public Speed(long totalBytesToProcess)
        {
            m_TotalBytesToProcess = totalBytesToProcess;
            DataPoints = new List<ByteProgress>();
            m_IndexOfRollingInterval = 0;
            // A negative one-second span marks the remaining time as not yet known.
            ExpectedTimeRemaining = new System.TimeSpan(0, 0, -1);
        }

        /// <summary>
        /// Any exception from the calculation is sent to Sentry and swallowed, so a bad sample
        /// never stops the transfer.
        /// </summary>
        public void UpdateSpeed(ByteProgress byteProgress)
        {
            try
            {
                DataPoints.Add(byteProgress);
                DetermineRollingIntervalIndex(SPEEDINTERVAL, byteProgress.ElapsedMilliseconds);
                CalculateSpeed();
            }
            catch (System.Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }

        }

        /// <summary>
        /// Current speed is computed over the window, from the window-start sample to the newest
        /// one: 50,000,000 bytes at 10,000 ms and 105,000,000 bytes at 15,500 ms give 55,000,000 /
        /// 5,500 = 10,000 bytes per ms, times 1000 = 10,000,000 bytes per second. The division
        /// happens before the multiplication, so any fraction of a byte per ms is dropped.
        /// </summary>
        private void CalculateSpeed()
        {
            int index = m_IndexOfRollingInterval;
            long timeBetweenLastestByteProgressAndRollingInterval = this.DataPoints[this.DataPoints.Count - 1].ElapsedMilliseconds - this.DataPoints[index].ElapsedMilliseconds;
            long bytesBetweenLastestByteProgressAndRollingInterval = this.DataPoints[this.DataPoints.Count - 1].BytesProcessed - this.DataPoints[index].BytesProcessed;

            if (timeBetweenLastestByteProgressAndRollingInterval > 0)
            {
                Currentspeed = (bytesBetweenLastestByteProgressAndRollingInterval / timeBetweenLastestByteProgressAndRollingInterval) * 1000; // bytes per second
            }
            // Elapsed time is cut to whole seconds, so no average is set during the first second;
            // 15,500 ms counts as 15 s.
            if (this.DataPoints.Last().ElapsedMilliseconds / 1000 > 0)
            {
                AverageSpeed = this.DataPoints.Last().BytesProcessed / (this.DataPoints.Last().ElapsedMilliseconds / 1000);
            }
            if (Currentspeed > 0)
            {
                // The remaining bytes are divided by the current speed with integer division, so
                // the estimate is in whole seconds.
                ExpectedTimeRemaining = System.TimeSpan.FromSeconds((m_TotalBytesToProcess - this.DataPoints.Last().BytesProcessed) / Currentspeed);
            }
            // Forces zero once every byte is processed, overriding the estimate above.
            if (this.DataPoints.Last().BytesProcessed == m_TotalBytesToProcess)
            {
                ExpectedTimeRemaining = System.TimeSpan.FromSeconds(0);
            }
        }

        // Will set the rolling intervall to match the defined intervalInSeconds
        private void DetermineRollingIntervalIndex(int intervalInSeconds, double totalMilliseconds)
        {
            // Walks from the current window start toward the newest sample, leaving out the newest
            // one. A sample older than the interval becomes the new start, and the walk stops at
            // the first sample younger than it. For example, with the newest sample at 15,500 ms
            // and samples at 9,000, 10,000 and 11,000 ms, the start moves to 10,000 ms, because
            // 11,000 ms is less than 5 s old.
            int index = m_IndexOfRollingInterval;
            if (this.DataPoints.Count > 0)               // Only check if we have datapoints available
            {
                for (int i = m_IndexOfRollingInterval; i < this.DataPoints.Count - 1; i++)      // Start at last known rolling interval
                {
                    if ((totalMilliseconds - this.DataPoints[i].ElapsedMilliseconds) > intervalInSeconds * 1000)
                    {
                        index = i;               // Potential starting point of our rolling interval, looping till latest DtaPoint
                    }
                    if ((totalMilliseconds - this.DataPoints[i].ElapsedMilliseconds) < intervalInSeconds * 1000)
                    {
                        // Setting i past the end ends the loop, acting as a break.
                        i = this.DataPoints.Count + 1;  // Found Interval, break out of for loop
                    }
                }
                m_IndexOfRollingInterval = index;               // Update the rolling interval
            }
        }

        /// <summary>
        /// Divides the total byte count, not the remaining count, by the given speed; a speed of
        /// zero or less returns a zero span.
        /// </summary>
        public System.TimeSpan ExpectedTimeRemainingBasedOnAverageSpeed(long averageSpeed)
        {
            if (averageSpeed > 0)
            {
                return System.TimeSpan.FromSeconds(m_TotalBytesToProcess / averageSpeed);
            }
            return new System.TimeSpan(0);
        }
    }
}
