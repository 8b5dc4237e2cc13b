/*
 * Kinds of part; Shim is 0 and the rest count up by one in order.
 */
namespace Lorbetor {
	/// <summary>
	/// Kind of part.
	/// </summary>
	public enum PartType {
		Shim = 0,
		Rod,
		Head,
		Hub,
		Motor,
		Battery,
		Microcontroller,
		Scripted,
		DynamicResize,
		RecordCam,
	}
}
