/*
 * Exercises the configuration model. ConfigurationContainer holds a tree of groups keyed by
 * number, with configurations registered into them by key. The IConfigurationManager members reach
 * that container through its Container property, and Save hands only IPersistableConfiguration
 * entries to an ISettingStore. Parameter types are checked for clamping, pick-list conversions,
 * label and enabled events, and ConfigurationWarningException's default action. A last test checks
 * that every shared string in CommonResources resolves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SELVEREN.Common.Configurations;
using SELVEREN.Common.Logging;
using SELVEREN.Common.Properties;
using Xunit;

namespace SELVEREN.Common.Tests.Core
{
    public class ConfigurationsTests
    {
        /// <summary>
        /// Each test gets a fresh container, so registrations never carry over between tests.
        /// </summary>
        private static ConfigurationContainer NewContainer() => new ConfigurationContainer(new Log4NetLogger("ConfigurationsTests"));

        [Fact]
        public void GroupsNestAndReRegisteringRenames()
        {
            var container = NewContainer();
            container.RegisterConfigurationGroup(1, "Display");
            container.RegisterConfigurationGroup(2, "Colours", 1);
            // Registering key 1 again renames the existing group and sets its sort order in place.
            // Display stays the only top-level group and keeps its child 2.
            container.RegisterConfigurationGroup(1, "Screen", sortOrder: 5);

            var display = Assert.Single(container.Configurations.Children);
            Assert.Equal(("Screen", 5), (display.DisplayName, display.SortOrder));
            Assert.Equal(2, Assert.Single(display.Children).GroupKey);
            Assert.True(container.HasConfigurationGroup(2));
            Assert.False(container.HasConfigurationGroup(3));

            // A group whose parent is missing is not kept, so a retry with a valid parent places it.
            Assert.Throws<KeyNotFoundException>(() => container.RegisterConfigurationGroup(20, "Fonts", 99));
            Assert.False(container.HasConfigurationGroup(20));
            // The retry with parent 1 succeeds and appends Fonts after Colours, so children keep
            // registration order.
            container.RegisterConfigurationGroup(20, "Fonts", 1);
            Assert.Equal(new[] { 2, 20 }, display.Children.Select(c => c.GroupKey));
        }

        [Fact]
        public void RegisterReplaceRemoveAndLookUp()
        {
            var container = NewContainer();
            container.RegisterConfigurationGroup(1, "Display");
            container.RegisterConfigurationGroup(2, "Sound");
            var first = new Plain(10);
            var second = new Plain(10);

            // Group 7 was never registered, so Register throws and first is not added anywhere.
            Assert.Throws<InvalidOperationException>(() => container.Register(first, 7));
            container.Register(first, 1);
            // second shares key 10 with first, which takes first out of group 1. Stored, also key
            // 10, then goes into the root group while second stays in group 2, for a total of two.
            container.Register(second, 2);
            container.Register(new Stored(10, "x"), ConfigurationContainer.RootGroup);

            // The replaced configuration leaves its old group.
            Assert.Equal(2, container.TotalConfigurations);
            Assert.Empty(container.Configurations.Children[0].Configurations);
            Assert.Same(second, Assert.Single(container.Configurations.Children[1].Configurations));
            Assert.True(container.HasConfiguration(10));
            Assert.False(container.HasConfiguration(11));
            Assert.Null(container.GetConfiguration(11));

            // Removing second from group 2 succeeds once, and a second attempt returns false.
            // After that, key 10 resolves to Stored.
            Assert.True(container.RemoveConfiguration(second, 2));
            Assert.False(container.RemoveConfiguration(second, 2));
            Assert.IsType<Stored>(container.GetConfiguration(10));
        }

        [Fact]
        public void ManagerExtensionsReachTheContainerAndSaveWritesOnlyPersistableOnes()
        {
            // Manager defines none of RegisterGroup, Register or HasConfigurationGroup. Those
            // calls reach the container through IConfigurationManager itself.
            IConfigurationManager manager = new Manager(NewContainer());
            manager.RegisterGroup(1, "Display");
            manager.Register(new Stored(20, "blue"), 1);
            manager.Register(new Plain(21), 1);
            var store = new Store();

            manager.OnPersistData(store);

            Assert.True(manager.HasConfigurationGroup(1));
            Assert.Equal(2, manager.TotalConfigurations);
            // Only Stored implements IPersistableConfiguration, so the store receives a single
            // key: "Stored" plus key 20.
            Assert.Equal(new Dictionary<string, string> { ["Stored20"] = "blue" }, store.Values);
        }

        [Fact]
        public void NumericAndDecimalValuesClampToTheirRange()
        {
            var numeric = new NumericConfigurationParameter(null, 5) { MaxValue = 10 };
            var dec = new DecimalConfigurationParameter(null, 5) { MinValue = -1.5, MaxValue = 2.5 };

            // 12 is clamped to MaxValue 10. -3 becomes 0 even though no minimum was set, so the
            // floor defaults to zero.
            numeric.Value = 12;
            Assert.Equal(10, numeric.Value);
            numeric.Value = -3;
            Assert.Equal(0, numeric.Value);
            // The decimal parameter clamps 3 down to 2.5 and -4 up to -1.5.
            dec.Value = 3;
            Assert.Equal(2.5, dec.Value);
            dec.Value = -4;
            Assert.Equal(-1.5, dec.Value);
        }

        [Fact]
        public void PickListsConvertBetweenValuesTextsAndNumbers()
        {
            // ColourList labels items through GetDisplayValue and leaves Red out through
            // IsEligible, so only Green and Blue are offered.
            var list = new ColourList(Colour.Green);
            Assert.Equal(Colour.Green, list.SelectedItem.Item);
            Assert.Equal(new[] { "Green colour", "Blue colour" }, list.AvailableItems.Select(i => i.DisplayName));

            // GetValueAsInt accepts a number, numeric text, a display name or an enum name in any
            // case. It returns 3 even though no item has that value. Empty or unknown text gives
            // null.
            Assert.Equal(2, list.GetValueAsInt(2));
            Assert.Equal(3, list.GetValueAsInt("3"));
            Assert.Equal(2, list.GetValueAsInt("Blue colour"));
            Assert.Equal(2, list.GetValueAsInt("blue"));
            Assert.Null(list.GetValueAsInt(""));
            Assert.Null(list.GetValueAsInt("purple"));
            // GetValueAsString maps an enum value or its number to the display name, and passes
            // other text through unchanged.
            Assert.Equal("Green colour", list.GetValueAsString(Colour.Green));
            Assert.Equal("Blue colour", list.GetValueAsString(2));
            Assert.Equal("free text", list.GetValueAsString("free text"));
            // Names are parsed without regard to case, and numbers are accepted even outside the
            // enum, such as 7. Unknown text gives null.
            Assert.Equal(Colour.Red, list.GetValueFromString("RED"));
            Assert.Equal((Colour)7, list.GetValueFromString("7"));
            Assert.Null(list.GetValueFromString("purple"));

            list.Select(Colour.Blue);
            Assert.Equal(Colour.Blue, list.SelectedItem.Item);
            // Selecting Red, which is not eligible, clears the selection instead of keeping Blue.
            list.Select(Colour.Red);
            Assert.Null(list.SelectedItem);

            // With a null item list nothing is available. The selected item equals one with the
            // same value 1 but another name, so PickListItem equality ignores the display name.
            var plain = new PickListConfigurationParameter(null, new PickListItem(1, "one"), null);
            Assert.Empty(plain.AvailableItems);
            Assert.Equal(new PickListItem(1, "uno"), plain.SelectedItem);
        }

        [Fact]
        public void ButtonAndCheckboxLabelsAndEvents()
        {
            var pressed = new List<string>();
            var button = new ButtonConfigurationParameter(null, "Start",
                                                          ButtonConfigurationParameter.New(o => pressed.Add("run " + o), "Run"),
                                                          ButtonConfigurationParameter.New(o => pressed.Add("stop"), "Stop"));
            var changes = 0;
            button.LabelChanged += (s, e) => changes++;

            // Setting the label it already has raises no LabelChanged, so only the change to
            // Restart counts.
            button.Label = "Start";
            button.Label = "Restart";
            // The first action's delegate receives the argument given to Action, giving "run now";
            // Stop is never invoked.
            button.Actions[0].Action("now");

            Assert.Equal(1, changes);
            Assert.Equal(new[] { "Run", "Stop" }, button.Actions.Select(a => a.Label));
            Assert.Equal(new[] { "run now" }, pressed);

            // A checkbox given no texts of its own shows ON and OFF.
            var checkbox = new CheckboxConfigurationParameter<string>(null, "id", "Beep");
            Assert.Equal(("ON", "OFF"), (checkbox.CheckedText, checkbox.UncheckedText));

            var config = new Plain(1);
            var enabledChanges = 0;
            config.IsEnabledChanged += (s, e) => enabledChanges++;
            // Setting true raises nothing, so the configuration starts enabled. The switch to
            // false gives the one event.
            config.IsEnabled = true;
            config.IsEnabled = false;
            Assert.Equal(1, enabledChanges);
        }

        [Fact]
        public void WarningWithoutActionsCarriesOneOkAction()
        {
            // Built with no actions, the warning carries a single OK action whose delegate runs
            // without error.
            var warning = new ConfigurationWarningException("Check the sensor", "Sensor");
            var action = Assert.Single(warning.Actions);
            Assert.Equal("OK", action.Item2);
            action.Item1();

            // With an inner exception, the caption is that exception's type name. Actions that are
            // passed in replace the default OK action.
            var wrapped = new ConfigurationWarningException("Failed", new TimeoutException(), Tuple.Create((Action)(() => { }), "Retry"));
            Assert.Equal("TimeoutException", wrapped.Caption);
            Assert.Equal("Retry", Assert.Single(wrapped.Actions).Item2);
        }

        [Fact]
        public void EverySharedStringIsInTheResources()
        {
            // Reads every public static string property of CommonResources. Any property that
            // yields null has no matching resource entry.
            var missing = typeof(CommonResources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                                                 .Where(p => p.PropertyType == typeof(string) && p.GetValue(null) == null)
                                                 .Select(p => p.Name);

            Assert.Empty(missing);
            Assert.Equal("°C", CommonResources.degreeCelsius);
        }

        public enum Colour { Red, Green, Blue }

        /// <summary>
        /// Pick list over Colour that supplies its own display text and hides Red.
        /// </summary>
        private class ColourList : EnumPickListConfigurationParameter<Colour>
        {
            public ColourList(Colour selected) : base(null, selected) { }

            protected override string GetDisplayValue(Colour type) => type + " colour";

            protected override bool IsEligible(PickListItem value, Colour enumValue) => enumValue != Colour.Red;
        }

        /// <summary>
        /// Minimal configuration whose Refresh and Save do nothing, so tests can register it by key
        /// alone.
        /// </summary>
        private class Plain : DeviceConfiguration
        {
            public Plain(int key) : base(key) { }
            public override void Refresh(object configurationDevice) { }
            public override void Save(object configurationDevice) { }
        }

        /// <summary>
        /// Adds IPersistableConfiguration and writes its value under "Stored" plus its key, which
        /// gives Save something to persist.
        /// </summary>
        private class Stored : Plain, IPersistableConfiguration
        {
            private readonly string _value;
            public Stored(int key, string value) : base(key) { _value = value; }
            public void OnPersistData(ISettingStore settingStorage) => settingStorage.Save("Stored" + Key, _value);
            public void OnRefresh(ISettingStore settingStore) { }
        }

        /// <summary>
        /// Implements only the members it must and forwards them to the container; OnRefresh does
        /// nothing.
        /// </summary>
        private class Manager : IConfigurationManager
        {
            public Manager(ConfigurationContainer container) { Container = container; }
            public ConfigurationContainer Container { get; }
            public ConfigurationGroup Configurations => Container.Configurations;
            public int TotalConfigurations => Container.TotalConfigurations;
            public DeviceConfiguration GetConfiguration(int key) => Container.GetConfiguration(key);
            public void OnPersistData(ISettingStore settingStorage) => Container.Save(settingStorage);
            public void OnRefresh(ISettingStore settingStore) { }
        }

        /// <summary>
        /// Keeps saved settings in a dictionary, where a later save of the same key overwrites the
        /// earlier one. The object overload stores ToString, or null for a null value.
        /// </summary>
        private class Store : ISettingStore
        {
            public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();
            public void Save(string setting, string value) => Values[setting] = value;
            public void Save(string setting, object value) => Values[setting] = value?.ToString();
            public string Get(string setting) => Values[setting];
            public T Get<T>(string setting) => (T)(object)Values[setting];
        }
    }
}
