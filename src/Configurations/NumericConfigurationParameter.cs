/*
 * Integer counterpart of the decimal parameter. Value is clamped into MinValue..MaxValue when set,
 * MaxValue starts at int.MaxValue and MinValue at 0, slider display starts off, and units are kept
 * for metric and imperial.
 */
using SELVEREN.Common.Units;

namespace SELVEREN.Common.Configurations
{
    public class NumericConfigurationParameter : ConfigurationParameter
    {
        private int _value;

        public NumericConfigurationParameter(DeviceConfiguration parent,
            int value = 0,
            string displayName = null,
            string description = null) : base(parent, ConfigurationParameterType.NumericEntry)
        {
            DisplayName = displayName;
            Description = description;
            MaxValue = int.MaxValue;
            // Bypasses the clamp, so an out-of-range initial value stays until Value is next
            // assigned.
            _value = value;
        }

        public Unit MetricUnits { get; set; }

        public Unit ImperialUnits { get; set; }

        public int MaxValue { get; set; }

        public int MinValue { get; set; }

        public bool DisplayAsSlider { get; set; }

        public int Value
        {
            get => _value;
            set
            {
                if (value > MaxValue) value = MaxValue;
                if (value < MinValue) value = MinValue;
                _value = value;
            }
        }
    }
}
