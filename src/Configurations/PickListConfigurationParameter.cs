/*
 * Defines a pick-list parameter: a selected item plus the items on offer. Each PickListItem wraps
 * an arbitrary value with a display name, an optional description and a selectable flag that
 * starts true. Items compare equal when they wrap equal values and have the same runtime type,
 * whatever their display names.
 */
using System;
using System.Collections.Generic;

namespace SELVEREN.Common.Configurations
{
    public class PickListItem
    {
        private readonly string _displayName;
        private readonly object _item;

        public PickListItem(object item, string displayName)
        {
            _item = item;
            _displayName = displayName;
            IsSelectable = true;
        }

        public string DisplayName => _displayName;

        public object Item => _item;

        public string Description { get; set; }

        public bool IsSelectable { get; protected set; }

        protected bool Equals(PickListItem other)
        {
            // Uses object.Equals on the wrapped values, so two items that both wrap null are
            // equal.
            return Equals(_item, other._item);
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

            return Equals((PickListItem)obj);
        }

        public override int GetHashCode()
        {
            // Keeps the hash consistent with equality: items wrapping null all hash to 0.
            if (_item == null)
            {
                return 0;
            }

            return _item.GetHashCode();
        }
    }
    public class PickListConfigurationParameter : ConfigurationParameter
    {
        private readonly IList<PickListItem> _availableItems;

        public PickListConfigurationParameter(DeviceConfiguration parent, PickListItem selectedItem, IList<PickListItem> selectableItems)
            : base(parent, ConfigurationParameterType.PickList)
        {
            SelectedItem = selectedItem;
            // A null list becomes empty. SelectedItem is not checked against the list.
            _availableItems = selectableItems ?? new List<PickListItem>();
        }

        /// <summary>
        /// Leaves the item list null, so AvailableItems returns null unless a subclass overrides
        /// it, as the enum pick list does.
        /// </summary>
        protected PickListConfigurationParameter(DeviceConfiguration parent) : base(parent, ConfigurationParameterType.PickList)
        {
        }

        public PickListItem SelectedItem { get; set; }

        
        public bool DisplayAsCombobox { get; set; }

        public virtual IList<PickListItem> AvailableItems => _availableItems;

        public event EventHandler AvailableItemsChanged;

        /// <summary>
        /// Nothing in this class calls this. Code that changes the items must raise it to notify
        /// listeners.
        /// </summary>
        protected internal virtual void RaiseAvailableItemsChanged()
        {
            AvailableItemsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
