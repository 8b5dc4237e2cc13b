using BeauCast;

namespace Lorbetor.Humans.HumanTypes {
    static public class Message {
        /// <summary>
        /// A human was knocked out; carries that human
        /// </summary>
        static public readonly MsgType<HumanAdultController> OnKnockout = MsgType.Declare<HumanAdultController>("Human.OnKnockout");
    }
}
