using BeauCast;

namespace Lorbetor.Humans.HumanTypes
{
	/// <summary>
	/// Messages about the humans.
	/// </summary>
	static public class Message
	{
		/// <summary>
		/// A human was knocked out.
		/// </summary>
		static public readonly MsgType<HumanAdultController> OnKnockout = MsgType.Declare<HumanAdultController>("Human.OnKnockout").Immediate();
	}
}
