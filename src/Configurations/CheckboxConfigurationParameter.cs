/*
 * Defines a checkbox parameter that holds a checked state and the text shown for each state, which
 * defaults to ON and OFF. A generic subclass also carries an identifier of type T that is fixed at
 * construction.
 */
namespace SELVEREN.Common.Configurations
{
    public class CheckboxConfigurationParameter: ConfigurationParameter
    {

        public CheckboxConfigurationParameter(DeviceConfiguration parent,
            string displayName = null,
            bool isChecked = false,
            string checkedName = "ON",
            string uncheckedName = "OFF") : base(parent, ConfigurationParameterType.CheckBox)
        {
            DisplayName = displayName;
            IsChecked = isChecked;
            CheckedText = checkedName;
            UncheckedText = uncheckedName;
        }

        public string CheckedText { get; set; }

        public string UncheckedText { get; set; }

        public bool IsChecked { get; set; }
    }

    public class CheckboxConfigurationParameter<T> : CheckboxConfigurationParameter
    {
        public T ID { get; private set; }


        /// <summary>
        /// Passes every display option to the base constructor unchanged and adds only ID, which
        /// code outside the class cannot reassign.
        /// </summary>
        public CheckboxConfigurationParameter(DeviceConfiguration parent, T id,
            string displayName = null,
            bool isChecked = false,
            string checkedName = "ON",
            string uncheckedName = "OFF"
            ) : base(parent, displayName, isChecked, checkedName, uncheckedName)
        {
            ID = id;
        }
    }

}
