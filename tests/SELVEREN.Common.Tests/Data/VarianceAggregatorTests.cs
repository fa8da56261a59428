/*
 * Checks VarianceAggregator's mean, min, max, variance and standard deviation as points are added,
 * and that Reset returns it to its empty state.
 */
using System;
using SELVEREN.Common.Data.Statistics;
using Xunit;

namespace SELVEREN.Common.Tests.Data
{
    public class VarianceAggregatorTests
    {
        [Fact]
        public void AggregatesThePointsAndResets()
        {
            var aggregator = new VarianceAggregator();
            // With no points every statistic is null.
            Assert.Null(aggregator.Mean);
            Assert.Null(aggregator.Min);
            Assert.Null(aggregator.Max);

            aggregator.AddDataPoint(4);
            aggregator.AddDataPoint(2);
            Assert.Equal(3, aggregator.Mean);
            // Two points give a mean of 3 but a null Variance, while StandardDeviation is already
            // 0.
            Assert.Null(aggregator.Variance);
            Assert.Equal(0, aggregator.StandardDeviation);

            foreach (var point in new double[] { 4, 4, 5, 5, 7, 9 })
                aggregator.AddDataPoint(point);
            Assert.Equal(5, aggregator.Mean.Value, 12);
            Assert.Equal(2, aggregator.Min);
            Assert.Equal(9, aggregator.Max);
            // Over 2, 4, 4, 4, 5, 5, 7, 9 the mean is 40 / 8 = 5 and the squared deviations sum to
            // 9 + 3 + 0 + 4 + 16 = 32; dividing by n − 1 = 7 gives 32/7.
            Assert.Equal(32.0 / 7, aggregator.Variance.Value, 12);
            Assert.Equal(Math.Sqrt(32.0 / 7), aggregator.StandardDeviation.Value, 12);

            aggregator.Reset();
            Assert.Equal(0, aggregator.DataPointCount);
            Assert.Null(aggregator.Mean);
            Assert.Null(aggregator.Variance);
        }
    }
}
