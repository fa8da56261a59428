/*
 * Builds a pick list from the values of T, which must be an enum type for Enum.GetValues to
 * succeed. Subclasses supply a display string for each value. Those strings are mapped to values
 * once and cached in DisplayValues, while AvailableItems builds a fresh item list on every read,
 * keeping only the values that IsEligible accepts. The conversion helpers translate between enum
 * values, display strings, names and integers for callers that hold untyped values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELVEREN.Common.Configurations
{
    public abstract class EnumPickListConfigurationParameter<T> : PickListConfigurationParameter where T : struct
    {
        protected abstract string GetDisplayValue(T type);

        private IReadOnlyDictionary<string, T> _displayValues;

        protected EnumPickListConfigurationParameter(DeviceConfiguration parent, T selectedItem)
            : base(parent)
        {

            // Runs inside the base constructor, so a subclass's GetDisplayValue, GetDescription
            // and IsEligible overrides execute before its own constructor body. If the value is
            // not eligible, SelectedItem stays null.
            foreach (var item in AvailableItems)
            {
                if (item.Item.Equals(selectedItem))
                {
                    SelectedItem = item;
                    break;
                }
            }
        }

        public override List<Tuple<string, string>> GetAdditionalDescriptions()
        {
            return AvailableItems.Where(item => !string.IsNullOrEmpty(item.Description)).Select(item => new Tuple<string,string>(item.DisplayName, item.Description)).ToList();
        }

        protected EnumPickListConfigurationParameter(DeviceConfiguration parent) : base(parent)
        {
        }

        public PickListItem GetItem(T enumValue)
        {
            // Returns null when the value is filtered out by IsEligible. Select then clears the
            // selection.
            return AvailableItems.FirstOrDefault(item => enumValue.Equals(item.Item));
        }

        public void Select(T enumValue)
        {
            SelectedItem = GetItem(enumValue);
        }

        protected IReadOnlyList<T> Types => Enum.GetValues(typeof(T)).Cast<T>().ToList();

        public sealed override IList<PickListItem> AvailableItems
        {
            get
            {
                // New items are made on every read, so changes to a returned list are not kept.
                var items = new List<PickListItem>();
                foreach (var values in DisplayValues)
                {
                    var item = new PickListItem(values.Value, values.Key)
                    {
                        Description = GetDescription(values.Value)
                    };
                    if (IsEligible(item, values.Value))
                    {
                        items.Add(item);
                    }
                }

                return items;
            }
        }

        protected virtual bool IsEligible(PickListItem value, T enumValue)
        {
            return true;
        }

        protected virtual string GetDescription(T value)
        {
            return null;
        }

        public IReadOnlyDictionary<string, T> DisplayValues => _displayValues ?? (_displayValues = CreateDisplayValues());

        protected virtual IReadOnlyDictionary<string, T> CreateDisplayValues()
        {
            var values = new Dictionary<string, T>();
            foreach (T type in Types)
            {
                var displayValue = GetDisplayValue(type);
                // Two values sharing a display string make Dictionary.Add throw ArgumentException.
                values.Add(displayValue, type);
            }

            return values;
        }


        public int? GetValueAsInt(object value)
        {
            if (value is int)
            {
                return (int)value;
            }

            if (value is string input)
            {
                if (string.IsNullOrEmpty(input))
                {
                    return null;
                }

                // A numeric string is taken as it is: "3" gives 3 without checking that the enum
                // defines 3.
                if (int.TryParse(input, out int number))
                {
                    return number;
                }
                // A string that matches nothing gives null from GetValueFromString.
                var type = GetValueFromString(input);
                // A match found by display string or enum name is converted to its underlying
                // number.
                return type == null ? (int?)null : Convert.ToInt32(type);
            }

            try
            {
                // Covers boxed enum values and other convertible types. A null value gives 0, and
                // a failed conversion gives null.
                return Convert.ToInt32(value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string GetValueAsString(object value)
        {
            if (value is T type)
            {
                return ConvertToDisplay(type);
            }

            if (value is int i)
            {
                // Unboxing the int as T requires the enum's underlying type to be int. Otherwise
                // it throws InvalidCastException.
                return ConvertToDisplay((T)((object)i));
            }

            // Strings pass through unchanged. Any other type gives null.
            return value as string;
        }

        public string ConvertToDisplay(T type)
        {
            foreach (var item in DisplayValues)
            {
                if (type.Equals(item.Value))
                {
                    return item.Key;
                }
            }

            // Reached only when CreateDisplayValues left the value out, in which case the enum's
            // own name is shown.
            return type.ToString();
        }

        public object GetValueFromString(string value)
        {
            // Tries, in order, an exact case-sensitive display string, then the enum name ignoring
            // case, then an integer, and returns null when none matches. value must not be null,
            // because the dictionary lookup rejects a null key.
            if (DisplayValues.ContainsKey(value))
            {
                return DisplayValues[value];
            }

            if (Enum.TryParse<T>(value, true, out T type))
            {
                return type;
            }

            if (int.TryParse(value, out int number))
            {
                return (T) ((object) number);
            }

            return null;
        }

        public object GetValueFromInt(int value)
        {
            // There is no check that the enum defines the number, so 99 yields a T with no named
            // member.
            return (T)((object)value);
        }
    }
}
