/*
 * Base for a configuration identified by an integer Key, holding display text, a parameter list
 * and an enabled state, with Refresh and Save methods that take the device object. The generic
 * subclass casts that object to T and hands it to typed abstract overloads, so callers can work
 * with any configuration through object. Equality uses Key and exact runtime type, which is how
 * ConfigurationContainer detects duplicates.
 */
using System;
using System.Collections.Generic;

namespace SELVEREN.Common.Configurations
{
    public abstract class DeviceConfiguration<T> : DeviceConfiguration
    {
        public abstract void Refresh(T configurationDevice);

        public abstract void Save(T configurationDevice);

        protected DeviceConfiguration(int key) : base(key)
        {

        }
        protected DeviceConfiguration(int key, IList<ConfigurationParameter> parameters) : base(key, parameters)
        {
        }

        public override void Save(object configurationDevice)
        {
            // Throws InvalidCastException when the object is not a T. Refresh behaves the same
            // way.
            Save((T)configurationDevice);
        }

        public override void Refresh(object configurationDevice)
        {
            Refresh((T) configurationDevice);
        }
    }


    public abstract class DeviceConfiguration
    {
        private bool _isEnabled;

        protected DeviceConfiguration(int key) : this(key, null)
        {
        }

        protected DeviceConfiguration(int key, IList<ConfigurationParameter> parameters)
        {
            Key = key;
            // The field starts false, so this assignment raises IsEnabledChanged through the
            // virtual method. Any override therefore runs before the derived constructor body.
            IsEnabled = true;

            // A null list becomes an empty one, and the private setter keeps Parameters from
            // becoming null later.
            Parameters = parameters ?? new List<ConfigurationParameter>();
        }

        public int Key { get; private set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public IList<ConfigurationParameter> Parameters { get; private set; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // The event fires only when the stored value actually changes.
                var prevValue = _isEnabled;
                _isEnabled = value;
                if (prevValue != _isEnabled)
                {
                    RaiseIsEnabledChanged();
                }
            }
        }

        public event EventHandler IsEnabledChanged;

        public abstract void Refresh(object configurationDevice);

        public abstract void Save(object configurationDevice);

        protected bool Equals(DeviceConfiguration other)
        {
            return Key == other.Key;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((DeviceConfiguration)obj);
        }

        public override int GetHashCode()
        {
            return Key;
        }

        public override string ToString()
        {
            return $"Key: {Key}, Type: {GetType().Name}";
        }

        protected virtual void RaiseIsEnabledChanged()
        {
            IsEnabledChanged?.Invoke(this, EventArgs.Empty);

        }
    }
}
