/*
 * Floating-point parameter whose Value is clamped into MinValue..MaxValue on every assignment. It
 * also carries metric and imperial units, a step size, a format string and a slider display flag.
 * Defaults are MinValue 0, MaxValue int.MaxValue, Increment 1 and slider display on.
 */
using SELVEREN.Common.Units;

namespace SELVEREN.Common.Configurations
{
    public class DecimalConfigurationParameter : ConfigurationParameter
    {
        private double _value;
        public DecimalConfigurationParameter(DeviceConfiguration parent,
            double value = 0,
            string displayName = null,
            string description = null,
            double epsilon = double.Epsilon) : base(parent, ConfigurationParameterType.DecimalEntry)
        {
            DisplayName = displayName;
            Description = description;
            MaxValue = int.MaxValue;

            // Written to the field directly, so the initial value is not clamped.
            _value = value;
            Epsilon = epsilon;
            Increment = 1;
            DisplayAsSlider = true;
        }

        public Unit MetricUnits { get; set; }

        public Unit ImperialUnits { get; set; }

        public double MaxValue { get; set; }

        public double MinValue { get; set; }

        public bool DisplayAsSlider { get; set; }

        public double Value
        {
            get => _value;
            set
            {
                // Maximum is applied first, then minimum. With a range of 0..10, 12 becomes 10 and
                // -3 becomes 0. If MinValue exceeds MaxValue, MinValue wins.
                if (value > MaxValue) value = MaxValue;
                if (value < MinValue) value = MinValue;
                _value = value;
            }
        }

        public double Epsilon { get; set; }

        public double Increment { get; set; }

        public string StringFormat { get; set; }

    }
}
