namespace SELVEREN.Common.Units
{
	/// <summary>Defines an enumeration of various measurement systems used around the globe.</summary>
	public enum UnitSystem
	{
        /// <summary>The Imperial measurement system. 
        ///          Units in this system include miles, feet, yards, inches, acres, pounds, and pints.</summary>
        Imperial,
        /// <summary>The Metric measurement system. In this system, every unit can be decimal-divided or -multiplied. 
        ///          Units in this system include meters, grams, centimeters, kilometers, liters, and hectares.</summary>
        Metric
	}
}
