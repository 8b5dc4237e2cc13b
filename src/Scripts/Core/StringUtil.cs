/*
 * Finds the trailing number of a name and builds the next name in a numbered series; IncrementName
 * uses the start index from TryParseIntAtEnd to cut off the old number.
 */
using System;

namespace Lorbetor
{
	/// <summary>
	/// Small string helpers: names ending in a number.
	/// </summary>
	static public class StringUtil
	{
		/// <summary>
		/// Reads the run of digits that ends the string ("Motor 12" gives 12, starting at index 6).
		/// False (value 0, index the string's length) if the string does not end in a digit
		/// or the digits do not fit an int.
		/// </summary>
		static public bool TryParseIntAtEnd(string inString, out int outValue, out int outStartIndex)
		{
			outValue = 0;
			outStartIndex = inString == null ? 0 : inString.Length;
			if (string.IsNullOrEmpty(inString))
				return false;

			int start = inString.Length;
			// Only ASCII digits count, so in "Motor -3" the run is "3" and the minus stays in the
			// prefix.
			while (start > 0 && inString[start - 1] >= '0' && inString[start - 1] <= '9')
				--start;
			if (start == inString.Length)
				return false;

			int value;
			// NumberStyles.None allows digits only. A run too long for an int, such as eleven
			// nines, fails here and leaves the outputs at 0 and the string length.
			if (!int.TryParse(inString.Substring(start), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out value))
				return false;

			outValue = value;
			outStartIndex = start;
			return true;
		}

		/// <summary>
		/// The next name in a numbered series: "Motor 2" gives "Motor 3";
		/// a name that does not end in a number gets the separator and 1 ("Motor" gives "Motor 1").
		/// A separator of '\0' adds none.
		/// </summary>
		static public string IncrementName(string inName, char inSeparator = ' ')
		{
			inName = inName ?? string.Empty;
			int value, start;
			// Leading zeros are lost: "Motor 09" gives "Motor 10". At int.MaxValue, or when the
			// digits overflow, the number is not incremented and a new suffix is appended instead.
			if (TryParseIntAtEnd(inName, out value, out start) && value < int.MaxValue)
				return inName.Substring(0, start) + (value + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);

			// A null or empty name becomes "1", and a name already ending in the separator, such
			// as "Motor ", gives "Motor 1".
			if (inSeparator == '\0' || inName.Length == 0 || inName[inName.Length - 1] == inSeparator)
				return inName + "1";
			return inName + inSeparator + "1";
		}
	}
}
