/*
 * Exception that carries a caption and a list of choices, each an Action paired with its label,
 * for presenting a configuration warning. When no choices are passed, one do-nothing action
 * labelled with the Ok resource string is added, so a newly built exception always has at least
 * one choice.
 */
using System;
using System.Collections.Generic;
using SELVEREN.Common.Properties;

namespace SELVEREN.Common.Configurations
{
    public class ConfigurationWarningException : Exception
    {
        private readonly List<Tuple<Action, string>> _actions;
        public ConfigurationWarningException(string message, string caption, params Tuple<Action, string>[] actions) : base(message)
        {
            Caption = caption;
            _actions = new List<Tuple<Action, string>>(actions);
            if (_actions.Count == 0)
            {
                AddDefaultAction();
            }
        }

        public ConfigurationWarningException(string message, Exception innerException, params Tuple<Action, string>[] actions) : base(message, innerException)
        {
            // The caption is the inner exception's type name, so innerException must not be null.
            Caption = innerException.GetType().Name;
            _actions = new List<Tuple<Action, string>>(actions);
            if (_actions.Count == 0)
            {
                AddDefaultAction();
            }
        }

        public string Caption { get; set; }

        public IList<Tuple<Action, string>> Actions => _actions;

        private void AddDefaultAction()
        {
            _actions.Add(new Tuple<Action, string>(() => { }, CommonResources.Ok));
        }

    }
}
