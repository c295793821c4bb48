using System;

namespace DynamicComparer
{
	/// <summary>
	/// Defines the sort order of a property.
	/// </summary>
	public struct SortProperty
	{
		private string name;
		private bool descending;

		/// <summary>
		/// Gets or sets the name of the sortable property.
		/// </summary>
		/// <exception cref="System.ArgumentException">If the <i>value</i> is empty or only contains space characters.</exception>
		public string Name
		{
			get { return name; }
			set
			{
				// Null, empty and whitespace-only names are rejected. Stored names are trimmed, so
				// " Size " becomes "Size".
				if(value == null || value.Trim().Length == 0)
				{
					throw new ArgumentException("A property cannot have an empty name.");
				}
				name = value.Trim();
			}
		}

		/// <summary>
		/// Gets or sets whether the sort order should be ascending or descending.
		/// </summary>
		public bool Descending
		{
			get { return descending; }
			set { descending = value; }
		}

		/// <summary>
		/// Same trim-and-reject rule as the Name setter. The default struct constructor skips it
		/// and leaves the name null.
		/// </summary>
		public SortProperty(string propertyName)
		{
			if(propertyName == null || propertyName.Trim().Length == 0)
			{
				throw new ArgumentException("A property cannot have an empty name.");
			}
			name = propertyName.Trim();
			descending = false;
		}

		public SortProperty(string propertyName, bool sortDescending)
		{
			if(propertyName == null || propertyName.Trim().Length == 0)
			{
				throw new ArgumentException("A property cannot have an empty name.");
			}
			name = propertyName.Trim();
			descending = sortDescending;
		}
	}
}
