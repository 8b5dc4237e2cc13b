// Replacement of Beaudio's generated id enums and flags, written from how Lorbetor calls them; each id is the hash of its name, as AudioEngine.PostEvent(string) computes it.

namespace Beaudio
{
	public enum AudioEventID
	{
		Null = 0,
		BubbleMachineLoop = -2062186308,
		mus_challenge_outro = 1681680732,
		mus_collector_build = 2040808347,
		mus_collector_live = -1835263373,
		mus_first_delivery_build = -497700231,
		mus_first_delivery_live = 1619332525,
		mus_main_menu = 40719400,
		mus_sandbox_build = -1656268037,
		mus_sandbox_live = 1641893203,
		Play_sfx_toys_vacuum_run = 321773335,
		rb_piston_engine_release = 508966438,
		rb_piston_engine_start = 1248224145,
		rb_piston_loop = 2078789972,
		sfx_shared_motor_stall_long_middle_end = 804888154,
		sfx_shared_motor_stall_long_start = 377424929,
		sfx_shared_servo_mtr_flip_end = -1438922794,
		sfx_shared_servo_mtr_flip_loop_long = -1416565658,
		sfx_shared_servo_mtr_flip_start = -165365315,
	}

	public enum AudioParameterID
	{
		rb_piston_velocity_percentage = -597983110,
	}

	/// <summary>
	/// Options of a posted event; the stand-in device keeps them on the event.
	/// </summary>
	[System.Flags]
	public enum AudioEventFlags
	{
		None = 0,
		Default = None,
	}

	static public class SoundEvent
	{
		public const int SFX_Gear_Loop = -1921680831;
	}
}
