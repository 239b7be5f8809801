/// <summary>
/// String helpers.
/// </summary>
public static class StringExt
{
	/// <summary>
	/// Cuts the string to at most maxLength characters; null and shorter strings come back unchanged.
	/// </summary>
	public static string Truncate(this string value, int maxLength)
	{
		if (value == null || value.Length <= maxLength)
			return value;
		return value.Substring(0, maxLength);
	}
}
