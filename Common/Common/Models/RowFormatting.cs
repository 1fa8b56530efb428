namespace Common.Models
{
	/// <summary>
	/// How the key/value lines of a report block are laid out.
	/// </summary>
	public enum RowFormatting
	{
		/// <summary>Decided by the view: by the device width or the length of the texts.</summary>
		Auto = 0,
		LabelOnSameRow,
		ValueBelowLabel,
		/// <summary>Task fields: key and value.</summary>
		KeyValue,
		/// <summary>Custom properties, shown as two values.</summary>
		ValueValue,
	}
}
