/*
 * Defines the kinds of input a configuration parameter can use, plus a container interface that
 * exposes a configuration group, a count and lookup by integer key.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SELVEREN.Common.Configurations
{
	public enum ConfigurationParameterType
	{
		/// <summary>
		/// Explicit values keep each member's number fixed even if members are reordered.
		/// </summary>
		StringEntry = 0,
		PickList = 1,
		CheckBox = 2,
		NumericEntry = 3,
		DecimalEntry = 4,
        Button = 5
	}

	public interface IConfigurationManagerContainer
	{
		ConfigurationContainer Container { get; }
		ConfigurationGroup Configurations { get; }
		DeviceConfiguration GetConfiguration(int key);
		int TotalConfigurations { get; }
    }
}
