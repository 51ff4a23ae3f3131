using System.Collections.Generic;
using System.Linq;

namespace SchLibGenerationTool.Import
{
	/// <summary>
	/// One pasted line's values by property index.
	/// </summary>
	public class LineValues
	{
		private readonly SortedDictionary<int, string> values = new SortedDictionary<int, string>();

		public string this[int propertyIndex]
		{
			get { return values.TryGetValue(propertyIndex, out var value) ? value : null; }
		}

		public int Count
		{
			get { return values.Count; }
		}

		public void SetValue(int propertyIndex, string value)
		{
			values[propertyIndex] = value;
		}

		/// <summary>
		/// In ascending order.
		/// </summary>
		public IEnumerable<int> PropertyIndexes()
		{
			return values.Keys.ToList();
		}
	}

	public class LineValuesCollection : List<LineValues>
	{
	}

	/// <summary>
	/// Cells whose value was refused, by row and column index.
	/// </summary>
	public class ErrorsPositions
	{
		private readonly HashSet<KeyValuePair<int, int>> locations = new HashSet<KeyValuePair<int, int>>();

		public int Count
		{
			get { return locations.Count; }
		}

		public void AddErrorLocation(int rowIndex, int columnIndex)
		{
			locations.Add(new KeyValuePair<int, int>(rowIndex, columnIndex));
		}

		public bool Contains(int rowIndex, int columnIndex)
		{
			return locations.Contains(new KeyValuePair<int, int>(rowIndex, columnIndex));
		}
	}
}
