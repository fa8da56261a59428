/*
 * Describes a button shown among a device configuration's parameters. It carries one or more
 * ButtonAction entries, each pairing an Action<object> callback with its own label, plus optional
 * confirmation text and a toggle flag. The label can be watched through LabelChanged, which is
 * raised only when a new, different value is assigned.
 */
using SELVEREN.Common.Properties;
using System;
using System.Collections.Generic;

namespace SELVEREN.Common.Configurations
{
    public class ButtonConfigurationParameter : ConfigurationParameter
    {
        private readonly List<ButtonAction> _actions = new List<ButtonAction>();
        private readonly bool _isToggle;
        private string _label;

        /// <summary>
        /// Stores action first and then the params actions, in order. This overload leaves IsToggle
        /// false.
        /// </summary>
        public ButtonConfigurationParameter(DeviceConfiguration parent, string label, ButtonAction action,  params ButtonAction[] actions)
            : base(parent, ConfigurationParameterType.Button)
        {
            Label = label;
            _actions.Add(action);
            _actions.AddRange(actions);
        }

        /// <summary>
        /// Stores exactly one action and sets the toggle flag, which cannot change after
        /// construction.
        /// </summary>
        public ButtonConfigurationParameter(DeviceConfiguration parent, string label, ButtonAction action, bool isToggle)
            : base(parent, ConfigurationParameterType.Button)
        {
            Label = label;
            _actions.Add(action);
            _isToggle = isToggle;
        }


        public static ButtonAction New(Action<object> action, string label)
        {
            return new ButtonAction { Action = action, Label = label };
        }

        public IList<ButtonAction> Actions => _actions;

        public string ConfirmMessageText { get; set; }

        public string ConfirmMessageCaption { get; set; }

        public bool IsChecked { get; set; }

        public event EventHandler LabelChanged;

        public string Label
        {
            get => _label;
            set
            {
                // Assigning the same string again raises nothing. The constructor's own assignment
                // also raises the event, but no handler can be attached yet.
                if (_label != value)
                {
                    _label = value;
                    RaiseLabelChanged();
                }
            }
        }

        public bool IsToggle => _isToggle;

        protected virtual void RaiseLabelChanged()
        {
            LabelChanged?.Invoke(this, EventArgs.Empty);
        }


        public struct ButtonAction
        {
            public Action<object> Action { get; set; }

            public string Label { get; set; }
        }
    }
}
