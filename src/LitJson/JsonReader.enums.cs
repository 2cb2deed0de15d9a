namespace LitJson
{
	// Internal use only
	internal enum Condition {
		/// <summary>
		/// States the reader checks while parsing.
		/// </summary>
		InArray,
		InObject,
		NotAProperty,
		Property,
		Value
	}

}
