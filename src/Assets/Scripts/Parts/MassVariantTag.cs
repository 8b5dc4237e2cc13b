/*
 * Lists the weight classes of a part as integers that index the multiplier tables. Invalid is -1;
 * Unspecified, None and All share 0; Num counts the four values from 0 to 3.
 */
namespace Lorbetor {
	/// <summary>
	/// Mass variant of a part: its weight class, with its own mesh, mass and cost.
	/// </summary>
	public enum MassVariantTag {
		/// <summary>
		/// No valid variant: the part's default one is used.
		/// </summary>
		Invalid = -1,
		/// <summary>
		/// Unset is the same value as Invalid, so the two cannot be told apart.
		/// </summary>
		Unset = Invalid,

		/// <summary>
		/// The part has no variants.
		/// </summary>
		Unspecified = 0,
		None = Unspecified,

		/// <summary>
		/// The data fits every variant.
		/// </summary>
		All = Unspecified,

		Small = 1,
		Medium = 2,
		Large = 3,

		/// <summary>
		/// Number of tags (Unspecified to Large).
		/// </summary>
		Num = 4,
	}
}
