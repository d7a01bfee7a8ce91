using System.Collections.Generic;
using System.Globalization;

namespace Reliance.NET.UI
{
	/// <summary>
	/// The <see cref="PerformanceTracker"/> is used to gather
	/// timing metrics from software entry points.
	/// </summary>
	internal class PerformanceTracker
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PerformanceTracker"/> class.
		/// </summary>
		/// <param name="name">A category name.</param>
		/// <param name="serialNumber">A serial number.</param>
		public PerformanceTracker(string name, string serialNumber)
		{
			this._name = name;
			this._eventPayload = new Dictionary<string, string>();
			// The serial number is the first payload entry, so adding "serialNumber" again throws.
			this.AddProperty("serialNumber", serialNumber);
		}

		/// <summary>
		/// Add a metric to this entry.
		/// </summary>
		public void AddMetric(string key, int value)
		{
			this.AddMetric(key, (double)value);
		}

		/// <summary>
		/// Add a metric to this entry.
		/// </summary>
		public void AddMetric(string key, double value)
		{
			// Invariant culture keeps '.' as the decimal separator, so 1.5 is stored as "1.5" on
			// every locale.
			this._eventPayload.Add(key, value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Add a property to this entry.
		/// </summary>
		public void AddProperty(string key, string value)
		{
			// Dictionary.Add throws ArgumentException on a duplicate key, so each key can be added
			// only once per tracker.
			this._eventPayload.Add(key, value);
		}

		/// <summary>
		/// Merges a dictionary of metrics to this entry.
		/// </summary>
		public void Merge(IDictionary<string, double> dict)
		{
			return;
		}

		private readonly string _name;
		private Dictionary<string, string> _eventPayload;
	}
}
