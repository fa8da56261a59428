/*
 * Accumulates doubles one at a time, keeping count, min, max, mean and a running sum of squared
 * deviations without storing the points. AddDataPoint updates all of it in one pass; the getters
 * return null until a point exists, and Variance needs three. Reset returns to the empty state.
 */
namespace SELVEREN.Common.Data.Statistics
{
    using System;

    public class VarianceAggregator
    {
        private int _dataCount;

        private double _max;

        private double _mean;

        private double _min;

        /// <summary>
        /// Sum of squared deviations from the running mean; dividing it by count minus one gives
        /// the sample variance.
        /// </summary>
        private double _sumOfSquares;

        /// <summary>
        /// Gets the number of data points added to the aggregator.
        /// </summary>
        public int DataPointCount
        {
            get { return _dataCount; }
        }

        /// <summary>
        /// Gets the maximum.
        /// </summary>
        public double? Max
        {
            get
            {
                if (DataPointCount == 0)
                {
                    return null;
                }
                return _max;
            }
        }

        /// <summary>
        /// Gets the mean.
        /// </summary>
        public double? Mean
        {
            get
            {
                if (DataPointCount == 0)
                {
                    return null;
                }
                return _mean;
            }
        }

        /// <summary>
        /// Gets the minimum.
        /// </summary>
        public double? Min
        {
            get
            {
                if (DataPointCount == 0)
                {
                    return null;
                }
                return _min;
            }
        }

        /// <summary>
        /// Gets the standard deviation
        /// </summary>
        public double? StandardDeviation
        {
            get
            {
                // With fewer than three points this gives 0 rather than null, unlike Variance.
                if (DataPointCount > 2)
                {
                    double? variance = Variance;
                    if (variance.HasValue)
                    {
                        return Math.Sqrt(variance.Value);
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the variance.
        /// </summary>
        public double? Variance
        {
            get
            {
                if (_dataCount > 2)
                {
                    // Sample variance with an n-1 denominator: for 2, 4, 6 the sum is 8, so 8 / 2
                    // = 4.
                    return _sumOfSquares / (_dataCount - 1);
                }
                return null;
            }
        }

        /// <summary>
        /// Adds the data point.
        /// </summary>
        /// <param name="dataPoint">The data point.</param>
        public void AddDataPoint(double dataPoint)
        {
            // checked throws OverflowException past int.MaxValue instead of wrapping to a negative
            // count.
            _dataCount = checked(_dataCount + 1);
            if (_dataCount == 1)
            {
                _sumOfSquares = 0;
                _mean = dataPoint;
                _min = dataPoint;
                _max = dataPoint;
            }
            else
            {
                // Delta uses the old mean, the product the new one. Adding 2, 4, 6: after 4 the
                // mean is 3 and the sum 2; then delta is 3, mean 4, sum 2 + 3 × 2 = 8.
                double delta = dataPoint - _mean;
                _mean += delta/_dataCount;
                _sumOfSquares += delta*(dataPoint - _mean);
                if (dataPoint < _min)
                {
                    _min = dataPoint;
                }
                if (dataPoint > _max)
                {
                    _max = dataPoint;
                }
            }
        }

        /// <summary>
        /// Resets the aggregator to its initial state
        /// </summary>
        public void Reset()
        {
            // Zeroing the count makes the getters return null again; the next point reseeds mean,
            // min and max.
            _dataCount = 0;
            _mean = 0;
            _sumOfSquares = 0;
            _min = 0;
            _max = 0;
        }
    }
}
