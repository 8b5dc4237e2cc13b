/*
 * An empty Unity property attribute with no data, used as a field tag.
 */
namespace Lorbetor {
	public class EnumFlags: UnityEngine.PropertyAttribute
	{
		public EnumFlags()
		{
		}
	}
}
