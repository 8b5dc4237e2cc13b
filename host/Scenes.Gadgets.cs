/*
 * Builds the props level's gadgets as plain GameObjects under the roots it is given, handing each
 * component the child objects made beside it. BuildLivingRoom fills a room offset from its root,
 * then adds the level-wide ground and out-of-bounds volume under the root itself. BuildDiscoCorner
 * also takes the main camera, which the disco holds as well as its own film camera.
 * BuildCoursePlatforms takes the course elevator and reads its first two floors. Many lights,
 * screens and badges start inactive, so nothing is lit or shown when play begins.
 */
using Lorbetor.Humans;
using Lorbetor.Scripting;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// The props level's gadgets beside its vase, door, course and cafe: the living room (a candle and its lighter, a TV
	/// and its remote, a cello and its bow, a dance floor, a dusty shelf and its duster, a toxic goo tank, a see-through
	/// cabinet, a tiny person, a funding tag, a transmitter's listening glows), the lab's scanner door, the course's start
	/// and end platforms, a block that freezes on the robot's touch, and the level's ground and its out-of-bounds volume.
	/// </summary>
	static public partial class Scenes
	{
		/// <summary>
		/// Places every living-room gadget under one room object, then the ground and out-of-bounds
		/// volume under inRoot, so the room's offset never moves those two.
		/// </summary>
		static private void BuildLivingRoom(GameObject inRoot)
		{
			GameObject room = Child(inRoot, "LivingRoom");
			// The room's world position offsets every local position below: the lighter at local
			// (0,0,3) ends up at (-10,0,3), the cello at (-6,0,0).
			room.transform.position = new Vector3(-10, 0, 0);

			Candle candle = Child<Candle>(room, "Candle");
			// A trigger collider, so a body with a Rigidbody, such as the lighter, raises trigger
			// events as it passes into the candle instead of bumping off it.
			candle.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			candle.flameLight = Child<Light>(candle.gameObject, "FlameLight").gameObject;
			candle.flameParticles = Child<ParticleSystem>(candle.gameObject, "FlameParticles").gameObject;
			// Both flame pieces start inactive, so the candle is unlit when play begins.
			candle.flameLight.SetActive(false);
			candle.flameParticles.SetActive(false);
			GameObject lighter = Child(room, "Lighter");
			lighter.transform.localPosition = new Vector3(0, 0, 3);
			// A Rigidbody and a solid collider let physics move the lighter, and the Rigidbody is
			// what lets it raise trigger events against the candle's trigger.
			lighter.AddComponent<Rigidbody>();
			lighter.AddComponent<BoxCollider>();
			lighter.AddComponent<Lighter>();

			TV_Remote remote = Child<TV_Remote>(room, "TVRemote");
			remote.transform.localPosition = new Vector3(2, 0, 0);
			remote.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			// The TV screen is the room's child, not the remote's, so it stays put when the remote
			// moves; it starts hidden.
			remote.TVScreen = Child(room, "TVScreen");
			remote.TVScreen.SetActive(false);

			Cello cello = Child<Cello>(room, "Cello");
			cello.transform.localPosition = new Vector3(4, 0, 0);
			cello.celloAudioSource = cello.gameObject.AddComponent<AudioSource>();
			cello.celloMusic = new AudioClip() { name = "CelloMusic", length = 60 };
			cello.particles = Child<ParticleSystem>(cello.gameObject, "Notes");
			// Like the TV screen, the bow hangs off the room, not the cello: ten units past it
			// along z (local z 10 against the cello's 0), with its own Rigidbody and solid
			// collider.
			cello.bow = Child(room, "Bow");
			cello.bow.transform.localPosition = new Vector3(4, 0, 10);
			cello.bow.AddComponent<Rigidbody>();
			cello.bow.AddComponent<BoxCollider>();

			DiscoFloorOnly disco = Child<DiscoFloorOnly>(room, "DanceFloor");
			disco.discoFloor = Child<MeshRenderer>(disco.gameObject, "Floor");
			// A Material instance of its own, apart from the disco corner's floor material of the
			// same name, so changing one leaves the other alone.
			disco.discoFloor.sharedMaterial = new Material(Shader.Find("Standard")) { name = "DiscoFloor" };

			GameObject shelf = Child(room, "Shelf");
			shelf.transform.localPosition = new Vector3(6, 0, 0);
			shelf.AddComponent<BoxCollider>();
			shelf.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Dusty" };
			shelf.AddComponent<MeshFilter>();
			shelf.AddComponent<Cleanliness>();
			Duster duster = Child<Duster>(room, "Duster");
			duster.transform.localPosition = new Vector3(6, 0, 3);
			duster.gameObject.AddComponent<Rigidbody>();
			// The duster's Rigidbody plus trigger collider lets it raise trigger events as it
			// passes through the shelf's solid collider.
			duster.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			duster.particles_Dust = Child<ParticleSystem>(duster.gameObject, "Dust");
			duster.particles_Shine = Child<ParticleSystem>(duster.gameObject, "Shine");

			ToxicGoo goo = Child<ToxicGoo>(room, "ToxicGoo");
			goo.transform.localPosition = new Vector3(-4, 0, 0);
			goo.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			goo.enterParticles = Child<ParticleSystem>(goo.gameObject, "Splash");
			goo.audioObject = Child<Beaudio.AudioObject>(goo.gameObject, "Audio");

			TransparentCollider cabinet = Child<TransparentCollider>(room, "Cabinet");
			cabinet.transform.localPosition = new Vector3(-4, 0, 4);
			cabinet.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			cabinet.transparentMaterial = new Material(Shader.Find("Transparent")) { name = "SeeThrough" };

			TinyPerson tiny = Child<TinyPerson>(room, "TinyPerson");
			tiny.transform.localPosition = new Vector3(-6, 1, 0);
			tiny.gameObject.AddComponent<Rigidbody>();
			// The tiny person gets a Rigidbody and a capsule collider, so physics moves it like
			// the other loose props.
			tiny.gameObject.AddComponent<CapsuleCollider>();

			TransmitterListening listening = Child<TransmitterListening>(room, "Listening");
			// Two glow sprites sit under the listening component; the canvas below gets two images
			// with the same names, Glow1 and Glow2.
			Child<SpriteRenderer>(listening.gameObject, "Glow1");
			Child<SpriteRenderer>(listening.gameObject, "Glow2");

			Canvas listeningUI = Child<Canvas>(room, "ListeningUI");
			Child<Image>(listeningUI.gameObject, "Glow1");
			Child<Image>(listeningUI.gameObject, "Glow2");
			// Added last: on an active object AddComponent wakes the component at once, so both
			// glow images already exist under the canvas by then.
			listeningUI.gameObject.AddComponent<TransmitterListeningUI>();

			GameObject frozen = Child(room, "FreezeBlock");
			frozen.transform.localPosition = new Vector3(-6, 0, 4);
			frozen.AddComponent<Rigidbody>();
			frozen.AddComponent<BoxCollider>();
			// The freeze component is handed, as its m_Detector, the contact detector added to the
			// same block.
			StandIn.Set(frozen.AddComponent<FreezeOnRobotCollision>(), "m_Detector", frozen.AddComponent<RobotContactDetector>());

			GameObject ground = Child(inRoot, "Ground");
			ground.AddComponent<GroundPlane>();
			// A box 60 across and 0.1 thick, reaching 30 units each way from the ground object's
			// centre.
			ground.AddComponent<BoxCollider>().size = new Vector3(60, 0.1f, 60);
			GameObject outOfBounds = Child<OutOfBounds>(inRoot, "OutOfBounds").gameObject;
			// Worked: centred at y -20 with height 10, the trigger spans y -25 to -15 and 100
			// units each way, well past the ground's 30, so anything that falls off the edge drops
			// into it.
			outOfBounds.transform.position = new Vector3(0, -20, 0);
			BoxCollider bounds = outOfBounds.AddComponent<BoxCollider>();
			bounds.isTrigger = true;
			bounds.size = new Vector3(200, 10, 200);
		}

		/// <summary>
		/// The disco corner: the disco ball (a trigger: something pushed in while live cuts the lights with the breaker's sound, then
		/// lights the ball, the floor and its lights with its music; the backquote key switches to its film camera), and a shiny bauble
		/// that the baby beside it stares at once it is pushed up to her.
		/// </summary>
		static private void BuildDiscoCorner(GameObject inRoot, GameObject inMainCamera)
		{
			GameObject corner = Child(inRoot, "DiscoCorner");
			// A world position, so each piece's local position counts from (-2,1,-6); the baby at
			// local (3,0,4) ends up at (1,1,-2).
			corner.transform.position = new Vector3(-2, 1, -6);

			Disco disco = Child<Disco>(corner, "Disco");
			disco.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			// The disco's colours are red, green and blue; its floor material is its own instance,
			// apart from the living room's.
			disco.colors = new Color[] { Color.red, Color.green, Color.blue };
			disco.discoBall = Child<MeshRenderer>(disco.gameObject, "Ball");
			disco.discoBall.sharedMaterial = new Material(Shader.Find("Standard")) { name = "Ball" };
			disco.discoFloor = Child<MeshRenderer>(disco.gameObject, "Floor");
			disco.discoFloor.sharedMaterial = new Material(Shader.Find("Standard")) { name = "DiscoFloor" };
			disco.spotlight = Child<Light>(disco.gameObject, "Spotlight").gameObject;
			disco.discoLights = Child(disco.gameObject, "Lights");
			disco.discoLights.SetActive(false);
			disco.audioSource = disco.gameObject.AddComponent<AudioSource>();
			disco.breakerSound = new AudioClip() { name = "Breaker", length = 1 };
			disco.music = new AudioClip() { name = "DiscoMusic", length = 60 };
			disco.offLightsColor = Color.black;
			disco.cineCam = Child<Camera>(disco.gameObject, "CineCam").gameObject;
			// The main camera comes from the caller; the corner's only camera of its own is the
			// disco's CineCam.
			disco.mainCam = inMainCamera;

			GameObject shiney = Child(corner, "Shiney");
			shiney.transform.localPosition = new Vector3(3, 0, 0);
			shiney.AddComponent<Rigidbody>();
			shiney.AddComponent<BoxCollider>().isTrigger = true;
			shiney.AddComponent<Shiney>();

			HumanBabyController baby = Child<HumanBabyController>(corner, "Baby");
			baby.transform.localPosition = new Vector3(3, 0, 4);
			Child<CapsuleCollider>(baby.gameObject, "Body");
			Transform head = Child(baby.gameObject, "Head").transform;
			head.localPosition = new Vector3(0, 0.5f, 0);
			// The head sits half a unit above the baby's origin and is handed over as m_Head; the
			// Animator is added to the baby's own object and set as m_Animator.
			StandIn.Set(baby, "m_Head", head);
			StandIn.Set(baby, "m_Animator", baby.gameObject.AddComponent<Animator>());
		}

		/// <summary>
		/// The course's start and end platforms (a robot standing on the start is the platform's robot; the end's button
		/// and zone), the lab's scanner door (opened once its scanner is turned past its angle), the funding board's tag
		/// and the elevator floors whose colliders ignore each other.
		/// </summary>
		static private void BuildCoursePlatforms(GameObject inCourse, Course_Elevator inElevator)
		{
			StartPlatform start = Child<StartPlatform>(inCourse, "StartPlatform");
			// The start at local x -6 and the end at +6 are twelve units apart across the course.
			start.transform.localPosition = new Vector3(-6, 0, 0);
			start.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			StandIn.Set(start, "m_Text", Child<TextMesh>(start.gameObject, "Text"));
			StandIn.Set(start, "m_LoadingIcon", Child(start.gameObject, "Loading"));
			start.sprite = Child(start.gameObject, "Sprite");
			Child<StartPlatformMount>(start.gameObject, "Mount");

			EndPlatform end = Child<EndPlatform>(inCourse, "EndPlatform");
			end.transform.localPosition = new Vector3(6, 0, 0);
			end.matRed = new Material(Shader.Find("Standard")) { name = "Red" };
			end.matGreen = new Material(Shader.Find("Standard")) { name = "Green" };
			end.ps1 = Child<ParticleSystem>(end.gameObject, "Confetti1");
			end.ps2 = Child<ParticleSystem>(end.gameObject, "Confetti2");
			Rigidbody button = Child<Rigidbody>(end.gameObject, "Button");
			// Kinematic, so gravity and collisions leave the button in place; it moves only when
			// its transform or body is set directly.
			button.isKinematic = true;
			end.button = button.transform;
			// The one button Rigidbody is both the end's button transform and its
			// m_ButtonRigidbody; its renderer goes on the same object.
			StandIn.Set(end, "m_ButtonRigidbody", button);
			StandIn.Set(end, "m_ButtonRenderer", button.gameObject.AddComponent<MeshRenderer>());
			StandIn.Set(end, "m_Text", Child<TextMesh>(end.gameObject, "Text"));
			end.endzone = Child<EndZone>(end.gameObject, "EndZone");
			end.endzone.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			end.endZoneMesh = end.endzone.gameObject.AddComponent<MeshRenderer>();
			end.sprite = Child(end.gameObject, "Sprite");
			Child<EndPlatformMount>(end.gameObject, "Mount");

			GameObject frame = Child(inCourse, "ScannerDoor");
			frame.transform.localPosition = new Vector3(0, 0, 6);
			Rigidbody door = Child<Rigidbody>(frame, "Door");
			// A door panel 1 wide, 2 high and 0.1 deep on its own Rigidbody, which the scanner
			// holds as doorRb.
			door.gameObject.AddComponent<BoxCollider>().size = new Vector3(1, 2, 0.1f);
			DoorScanner scanner = Child<DoorScanner>(frame, "Scanner");
			scanner.transform.localEulerAngles = new Vector3(0, 0, 180);
			scanner.gameObject.layer = 23;
			scanner.doorRb = door;

			GameObject board = Child(inCourse, "FundingBoard");
			board.transform.localPosition = new Vector3(0, 1, -4);
			GameObject tag = Child(board, "FundingTag");
			// Inactive while its components are added: Unity holds back Awake on an inactive
			// object, so Grabbable and FundingTag wake only at SetActive(true), with the Rigidbody
			// and collider already in place.
			tag.SetActive(false);
			tag.AddComponent<Rigidbody>();
			tag.AddComponent<BoxCollider>();
			tag.AddComponent<Grabbable>();
			tag.AddComponent<FundingTag>();
			tag.SetActive(true);

			// The elevator needs at least two floors: indexes 0 and 1 are read directly, and an
			// index out of range throws; each floor gets a new BoxCollider.
			Collider[] floors = { inElevator.floors[0].gameObject.AddComponent<BoxCollider>(), inElevator.floors[1].gameObject.AddComponent<BoxCollider>() };
			// The list goes on the course object itself and holds exactly the two new floor
			// colliders.
			StandIn.Set(inCourse.AddComponent<IgnoreCollisionList>(), "m_Colliders", floors);
		}
	}
}
