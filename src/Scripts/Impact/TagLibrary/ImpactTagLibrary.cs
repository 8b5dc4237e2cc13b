/*
 * Indexed tag-name library contract plus its constants: the tag count and an error message.
 */
namespace Impact.TagLibrary
{
	public interface IImpactTagLibrary
	{
		string this[int index] { get; set; }
	}

	public static class ImpactTagLibraryConstants
	{
		public const int TagCount = 32;
		public const string TagLibraryNotFoundErrorMessage = "Assign an Impact Tag Library to see tag names.";
	}
}
