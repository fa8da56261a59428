/*
 * Base for every kind of parameter a device configuration exposes. It records the owning
 * configuration, the parameter's kind and a display name. Description is filled lazily from
 * OnGetDescription, and IsEditable raises IsEditableChanged only when its value actually changes.
 */
using System;
using System.Collections.Generic;

namespace SELVEREN.Common.Configurations
{
    public abstract class ConfigurationParameter
    {
        private readonly DeviceConfiguration _parent;
        private string _description;
        private bool _isEditable = true;

        protected ConfigurationParameter(DeviceConfiguration parent, ConfigurationParameterType type)
        {
            _parent = parent;
            Type = type;
        }

        protected DeviceConfiguration Parent => _parent;

        public ConfigurationParameterType Type { get; private set; }

        public string Description
        {
            // A null result is not cached, so while OnGetDescription returns null it is called
            // again on every read. Setting Description to null brings that lookup back.
            get => _description ?? (_description = OnGetDescription());
            set => _description = value;
        }

        public virtual List<Tuple<string, string>> GetAdditionalDescriptions()
        {
            // The base returns null rather than an empty list, so callers must handle null.
            return null;
        }

        protected virtual string OnGetDescription()
        {
            return null;
        }

        public string DisplayName { get; set; }

        public bool IsEditable
        {
            get => _isEditable;
            protected internal set
            {
                if (_isEditable != value)
                {
                    _isEditable = value;
                    RaiseIsEditableChanged();
                }
            }
        }

        protected virtual void RaiseIsEditableChanged()
        {
            IsEditableChanged?.Invoke(this, EventArgs.Empty);
        }
        public event EventHandler IsEditableChanged;
    }
}
