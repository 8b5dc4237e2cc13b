namespace Lorbetor
{
	/// <summary>
	/// Data whose values are properties found by key: the player-editable settings of a part.
	/// </summary>
	public interface IConfigurableData
	{
		/// <summary>
		/// The property with the given key, or null.
		/// </summary>
		IProperty GetProperty(string inKey);

		/// <summary>
		/// Takes the values of another data of the same kind.
		/// </summary>
		void CopyFrom(IConfigurableData inData);
	}
}
