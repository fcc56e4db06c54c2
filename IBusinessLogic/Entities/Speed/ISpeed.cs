using System;
using System.Collections.Generic;
using IBusinessLogic.Entities.Progress;

namespace IBusinessLogic.Entities.Speed
{
    /// <summary>
    /// The Speed interface.
    /// </summary>
    public interface ISpeed
    {
        /// <summary>
        /// Gets the current speed.
        /// </summary>
        /// <value>
        /// The current speed.
        /// </value>
        long Currentspeed { get; }

        /// <summary>
        /// Gets the average speed.
        /// </summary>
        /// <value>
        /// The average speed.
        /// </value>
        long AverageSpeed { get; }

        /// <summary>
        /// Gets the expected time remaining.
        /// </summary>
        /// <value>
        /// The expected time remaining.
        /// </value>
        TimeSpan ExpectedTimeRemaining { get; }

        /// <summary>
        /// Gets the data points.
        /// </summary>
        /// <value>
        /// The data points.
        /// </value>
        List<ByteProgress> DataPoints { get; }

        /// <summary>
        /// Update the speed.
        /// </summary>
        /// <param name="byteProgress">
        /// The byte progress.
        /// </param>
        void UpdateSpeed(ByteProgress byteProgress);

        /// <summary>
        /// The expected time remaining based on average speed.
        /// </summary>
        /// <param name="averageSpeed">
        /// The average speed.
        /// </param>
        /// <returns>
        /// The <see cref="TimeSpan"/>.
        /// </returns>
        TimeSpan ExpectedTimeRemainingBasedOnAverageSpeed(long averageSpeed);
    }
}
