/*
 * Builds the adult human prefab in code and places copies of it in scenes. AdultPrefab hands
 * BuildAdult to StandIn.CreatePrefab and takes the controller out through the closure. BuildAdult
 * makes the ragdoll limbs, face, head particles, speech bubble, targets rig with pose controller,
 * emergency stop with its restart trigger, reactions and contact detector. It writes each into
 * private serialized fields with StandIn.Set, then runs every CacheRefs. PlaceAdult instantiates
 * that prefab, names the copy and its RSEntity, and sets its starting path through a cached
 * FieldInfo. Positions are local to the root, with y up and the face toward -z.
 */
using System.Collections.Generic;
using System.Reflection;
using Lorbetor.Humans;
using Lorbetor.Humans.HumanTypes;
using Lorbetor.Scripting;
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor.Host
{
	/// <summary>
	/// The human prefabs as the editor holds them, with blank art: an adult's ragdoll body (head, back, pelvis, feet, hands)
	/// and its face, the targets rig that pulls it, its head particles and speech bubble, its reactions, its rule-script
	/// entity and the emergency stop button it carries, every serialized reference wired.
	/// </summary>
	static public class Humans
	{
		/// <summary>
		/// Looked up once, because m_InitialAnimationKeys is private and PlaceAdult must read and
		/// rewrite it on every copy.
		/// </summary>
		static private readonly FieldInfo s_InitialKeys = typeof(HumanAdultController).GetField("m_InitialAnimationKeys", BindingFlags.Instance | BindingFlags.NonPublic);

		/// <summary>An adult human facing -z (the way its head looks), standing on its origin.</summary>
		static public HumanAdultController AdultPrefab()
		{
			HumanAdultController prefab = null;
			// The prefab is only reachable through this callback, which sets the local that is
			// returned below.
			StandIn.CreatePrefab("HumanAdult", (root) => prefab = BuildAdult(root));
			return prefab;
		}

		/// <summary>Places an adult in the scene being built, walking the given path (if any) from live mode's start.</summary>
		static public HumanAdultController PlaceAdult(HumanAdultController inPrefab, string inName, Vector3 inPosition, Quaternion inRotation, params Transform[] inPath)
		{
			HumanAdultController human = Object.Instantiate(inPrefab, inPosition, inRotation);
			human.name = inName;
			// The rule-script entity takes the same name as the object.
			StandIn.Set(human.GetComponent<RSEntity>(), "m_EntityName", inName);
			// The keys are read out, given the path and written back whole; with no path passed,
			// params makes inPath an empty array rather than null.
			HumanInitialAnimationKeys keys = (HumanInitialAnimationKeys) s_InitialKeys.GetValue(human);
			keys.startingPathNodes = inPath;
			s_InitialKeys.SetValue(human, keys);
			return human;
		}

		static private HumanAdultController BuildAdult(GameObject root)
		{
			// Needs Assets.Register to have run so that "Humans/HumanConfig" is a registered
			// resource; the body, rig and controller all share this one config.
			HumanConfigurables config = Resources.Load<HumanConfigurables>("Humans/HumanConfig");
			root.AddComponent<Animator>();
			HumanAdultController human = root.AddComponent<HumanAdultController>();

			// body
			GameObject bodyGO = Child(root, "Body", Vector3.zero);
			HumanBody body = bodyGO.AddComponent<HumanBody>();
			HumanBodyRigidbodies bodies = new HumanBodyRigidbodies();
			HumanBodyColliders colliders = new HumanBodyColliders();
			// each limb's collider lies around its own bone and meets its neighbours only at their joints (the pelvis's top is the
			// back's bottom, the back's top the neck under the head), as the editor's ragdoll sizes them
			bodies.pelvisRb = Limb<BoxCollider>(bodyGO, "Pelvis", new Vector3(0, 1f, 0), ImpactMeterLocation.Spine, (c) => c.size = new Vector3(0.34f, 0.3f, 0.2f), out colliders.pelvisCol);
			bodies.backRb = Limb<CapsuleCollider>(bodyGO, "Back", new Vector3(0, 1.4f, 0), ImpactMeterLocation.Spine, (c) => { c.radius = 0.15f; c.height = 0.5f; }, out colliders.backCol);
			bodies.headRb = Limb<SphereCollider>(bodyGO, "Head", new Vector3(0, 1.8f, 0), ImpactMeterLocation.Head, (c) => c.radius = 0.12f, out colliders.headCol);
			// Each foot box sits 0.15 to either side and spans y 0.06 to 0.14, just above the
			// origin the human stands on.
			bodies.footLeftRb = Limb<BoxCollider>(bodyGO, "FootL", new Vector3(-0.15f, 0.1f, 0), ImpactMeterLocation.Feet, (c) => c.size = new Vector3(0.1f, 0.08f, 0.25f), out colliders.footLeftCol);
			bodies.footRightRb = Limb<BoxCollider>(bodyGO, "FootR", new Vector3(0.15f, 0.1f, 0), ImpactMeterLocation.Feet, (c) => c.size = new Vector3(0.1f, 0.08f, 0.25f), out colliders.footRightCol);
			// The hands are not part of HumanBodyRigidbodies, so their bodies are kept in locals
			// and wired into the hands, the all-bodies list, the pose rig and the contact
			// detector.
			Rigidbody handLRb = Limb<SphereCollider>(bodyGO, "HandL", new Vector3(-0.4f, 1.1f, 0), ImpactMeterLocation.Hand, (c) => c.radius = 0.06f, out colliders.handLeftCol);
			Rigidbody handRRb = Limb<SphereCollider>(bodyGO, "HandR", new Vector3(0.4f, 1.1f, 0), ImpactMeterLocation.Hand, (c) => c.radius = 0.06f, out colliders.handRightCol);
			HumanHands hands = new HumanHands() { left = handLRb.gameObject.AddComponent<HumanHand>(), right = handRRb.gameObject.AddComponent<HumanHand>() };
			// the limbs of the ragdoll do not collide with each other (the editor's ragdoll joins them)
			StandIn.Set(bodyGO.AddComponent<IgnoreCollisionList>(), "m_Colliders", new Collider[] { colliders.pelvisCol, colliders.backCol, colliders.headCol,
				colliders.footLeftCol, colliders.footRightCol, colliders.handLeftCol, colliders.handRightCol });

			// Face parts, particles and the speech bubble hang under the head limb, so they move
			// with the head rigidbody rather than with the root.
			GameObject head = bodies.headRb.gameObject;
			HumanFaceIO face = new HumanFaceIO();
			// Eyes and mouth sit at z -0.12, the head sphere's radius, on its -z face.
			face.eyesRenderer = Child(head, "Eyes", new Vector3(0, 0.05f, -0.12f)).AddComponent<MeshRenderer>();
			GameObject mouth = Child(head, "Mouth", new Vector3(0, -0.05f, -0.12f));
			face.mouthRenderer = mouth.AddComponent<MeshRenderer>();
			face.mouthAudioObject = mouth.AddComponent<Beaudio.AudioObject>();
			// the clothes' meshes merge into one, drawn with the human's material (blank art: nothing to merge)
			CombineSkinnedMeshes clothes = Child(bodyGO, "Clothes", Vector3.zero).AddComponent<CombineSkinnedMeshes>();
			// Empty lists rather than nulls, so the combine step has nothing to merge.
			clothes.skinnedMeshes = new System.Collections.Generic.List<SkinnedMeshRenderer>();
			clothes.meshFilters = new System.Collections.Generic.List<MeshFilter>();

			// Private serialized fields are filled by name, as the editor's inspector would; a
			// misspelt name here is not caught at compile time.
			StandIn.Set(body, "m_Rigidbodies", bodies);
			StandIn.Set(body, "m_Colliders", colliders);
			StandIn.Set(body, "m_Hands", hands);
			StandIn.Set(body, "m_Config", config);
			StandIn.Set(body, "m_FaceRenderers", face);
			// The seven limb bodies; the contact detector below gets the same seven in a different
			// order.
			StandIn.Set(body, "m_AllRigidbodies", new Rigidbody[] { bodies.headRb, bodies.backRb, bodies.pelvisRb, bodies.footLeftRb, bodies.footRightRb, handLRb, handRRb });

			// head particles and speech bubble
			HumanParticleSystem particles = Child(head, "Particles", new Vector3(0, 0.3f, 0)).AddComponent<HumanParticleSystem>();
			List<HeadParticleSystem> systems = new List<HeadParticleSystem>();
			// One child particle system per HeadParticleKey value, each named after its key, so
			// every key has a system.
			foreach (HeadParticleKey key in System.Enum.GetValues(typeof(HeadParticleKey)))
				systems.Add(new HeadParticleSystem() { headParticles = key, particleSystem = Child(particles.gameObject, key.ToString(), Vector3.zero).AddComponent<ParticleSystem>() });
			StandIn.Set(particles, "m_ParticleSystemList", systems.ToArray());

			HumanSpeechBubble bubble = Child(head, "SpeechBubble", new Vector3(0, 0.6f, 0)).AddComponent<HumanSpeechBubble>();
			bubble.bubbleText = Child(bubble.gameObject, "Text", Vector3.zero).AddComponent<Text>();
			bubble.bubbleImage = Child(bubble.gameObject, "Image", Vector3.zero).AddComponent<Image>();
			bubble.talkingIcon = Child(bubble.gameObject, "TalkingIcon", Vector3.zero);
			// The talking icon starts hidden.
			bubble.talkingIcon.SetActive(false);

			// the targets rig that pulls the body
			HumanTargetsRig rig = Child(root, "Rig", Vector3.zero).AddComponent<HumanTargetsRig>();
			// Hand and foot targets start on their limbs' positions; the elbow poles sit 0.2
			// further out, 0.1 higher and 0.3 toward +z.
			rig.handRTarget = Target(rig, "HandRTarget", new Vector3(0.4f, 1.1f, 0));
			rig.handRPole = Target(rig, "HandRPole", new Vector3(0.6f, 1.2f, 0.3f));
			rig.handLTarget = Target(rig, "HandLTarget", new Vector3(-0.4f, 1.1f, 0));
			rig.handLPole = Target(rig, "HandLPole", new Vector3(-0.6f, 1.2f, 0.3f));
			rig.footRTarget = Target(rig, "FootRTarget", new Vector3(0.15f, 0.1f, 0));
			rig.footLTarget = Target(rig, "FootLTarget", new Vector3(-0.15f, 0.1f, 0));
			// The waist target is at pelvis height.
			rig.waistTarget = Child(rig.gameObject, "Waist", new Vector3(0, 1f, 0)).transform;
			rig.bipedalBase = Child(rig.gameObject, "BipedalBase", Vector3.zero).transform;
			StandIn.Set(rig, "m_Config", config);
			StandIn.Set(rig, "m_Body", body);
			HumanPoseController poses = rig.gameObject.AddComponent<HumanPoseController>();
			// One empty pose library, shared by both rigs.
			HumanPoseLibrary library = StandIn.CreateAsset<HumanPoseLibrary>((l) => StandIn.Set(l, "m_Poses", new HumanPose[0]));
			// The upper rig drives the head, back and hands toward the hand targets; the lower rig
			// drives the pelvis and feet toward the foot targets.
			StandIn.Set(poses, "m_UpperRig", new HumanPoseController.Rig() { layer = HumanPoseController.UpperRigLayer, rigidbodies = new[] { bodies.headRb, bodies.backRb, handLRb, handRRb }, targets = new[] { rig.handLTarget, rig.handRTarget }, library = library });
			StandIn.Set(poses, "m_LowerRig", new HumanPoseController.Rig() { layer = HumanPoseController.LowerRigLayer, rigidbodies = new[] { bodies.pelvisRb, bodies.footLeftRb, bodies.footRightRb }, targets = new[] { rig.footLTarget, rig.footRTarget }, library = library });
			StandIn.Set(rig, "m_PoseController", poses);
			// Force points on the head, on the hands, and 0.2 above the back's centre (y 1.6), the
			// top of the back capsule's straight section.
			StandIn.Set(rig, "m_ForceTargets", new HumanTargetsRig.HumanBodyForceTargets()
			{
				headPos = Child(head, "HeadPos", Vector3.zero).transform,
				backStraightPos = Child(bodies.backRb.gameObject, "BackStraightPos", new Vector3(0, 0.2f, 0)).transform,
				handLeftPos = Child(handLRb.gameObject, "HandLeftPos", Vector3.zero).transform,
				handRightPos = Child(handRRb.gameObject, "HandRightPos", Vector3.zero).transform
			});

			// the emergency stop button it raises, with the restart trigger the robot must stay out of
			GameObject stopGO = Child(handRRb.gameObject, "EmergencyStop", new Vector3(0, 0.1f, 0));
			// The button hangs 0.1 above the right hand, the hand that raises it.
			EmergencyStopButton stop = stopGO.AddComponent<EmergencyStopButton>();
			stop.pPartcies = Child(stopGO, "Particles", Vector3.zero).AddComponent<ParticleSystem>();
			stop.pPartcies.gameObject.SetActive(false);
			stop.clickingSound = Child(stopGO, "Clicking", Vector3.zero).AddComponent<HumanSoundPlayOneshot>();
			GameObject trigger = Child(bodies.pelvisRb.gameObject, "RestartTrigger", Vector3.zero);
			BoxCollider zone = trigger.AddComponent<BoxCollider>();
			zone.isTrigger = true;
			// Reaches 6 either way in x and z and 2 up and down from the pelvis.
			zone.size = new Vector3(12, 4, 12);
			StandIn.Set(trigger.AddComponent<RSEntity>(), "m_PrefabName", "Trigger_ResetPlayer");
			trigger.AddComponent<RSRobotTriggerVolume>();
			// The trigger starts inactive, and so does the button's object below.
			trigger.SetActive(false);
			stop.rsRestartTrigger = trigger;
			stopGO.SetActive(false);

			// reactions
			List<HumanReactionField> reactions = new List<HumanReactionField>();
			// The seat reaction is made apart from the rest because its pelvis tag must be set; it
			// goes last in the list.
			HumanSeatReactionBehaviour seat = root.AddComponent<HumanSeatReactionBehaviour>();
			StandIn.Set(seat, "m_PelvisTag", bodies.pelvisRb.gameObject.AddComponent<HumanSeatTag>());
			// Every reaction is listed as an enabled override, in this order.
			foreach (HumanReactionBehaviour reaction in new HumanReactionBehaviour[] { root.AddComponent<HumanGrabReactionBehaviour>(), root.AddComponent<HumanReactionToRobotBehaviour>(), root.AddComponent<HumanReactionToBrokenObjects>(), root.AddComponent<HumanReactionToKnockOut>(),
				root.AddComponent<HumanReactionToBladesBehaviour>(), root.AddComponent<HumanReactionToFireBehaviour>(), root.AddComponent<HumanReactionToObjectives>(), seat })
				reactions.Add(new HumanReactionField() { enabled = true, reaction = reaction });
			root.AddComponent<HumanImpactProcessor>();
			HumanContactWithRobotDetector contact = root.AddComponent<HumanContactWithRobotDetector>();
			StandIn.Set(contact, "m_Rigidbodies", new Rigidbody[] { bodies.headRb, bodies.backRb, bodies.pelvisRb, bodies.footLeftRb, bodies.footRightRb, handLRb, handRRb });

			// the controller
			Transform lookTarget = Child(root, "LookTarget", new Vector3(0, 1.8f, -4)).transform;
			StandIn.Set(human, "m_Config", config);
			StandIn.Set(human, "m_IOBehaviours", new HumanIOBehaviours() { body = body, particleSystem = particles, speechBubble = bubble, targetsRig = rig });
			StandIn.Set(human, "m_InitialAnimationKeys", new HumanInitialAnimationKeys()
			{
				startingPathNodes = new Transform[0],
				armInitialPose = ArmAnimationKey.Idle,
				legInitialPose = LegAnimationKey.Stand,
				favoriteArmState = ArmAnimationKey.Idle,
				favoriteLegState = LegAnimationKey.Stand,
				faceKey = StaticFacialAnimationKey.Happy,
				stareKey = StareKey.Default,
				defaultStareTransform = Child(root, "DefaultStare", new Vector3(0, 1.7f, -3)).transform
			});
			StandIn.Set(human, "m_ReactionOverrides", reactions);
			StandIn.Set(human, "m_RobotContactDetector", contact);
			// Every adult from this prefab has the same gender.
			StandIn.Set(human, "m_Gender", HumanGender.Feminine1);
			human.m_LookTarget = lookTarget;
			human.speechBubble = bubble;
			human.EmergencyStopButton = stop;
			human.handleMeshes = new MeshRenderer[0];

			// its rule-script entity
			root.AddComponent<RSEntity>();
			// The rule-script components are added before the pass below, which runs CacheRefs on
			// every ICacheRefs in the hierarchy, inactive ones such as the stop button and restart
			// trigger included.
			root.AddComponent<RSHuman>();

			// the editor's caching of component references
			foreach (ICacheRefs cache in root.GetComponentsInChildren<ICacheRefs>(true))
				cache.CacheRefs();
			return human;
		}

		/// <summary>A limb of the ragdoll at the given place: its body, its collider shaped by the given sizes, its impact meter.</summary>
		static private Rigidbody Limb<T>(GameObject inBody, string inName, Vector3 inPosition, ImpactMeterLocation inLocation, System.Action<T> inShape, out Collider outCollider) where T : Collider
		{
			// The limb is a child of the body at the given local position, with its own Rigidbody,
			// its shaped collider, and an impact meter tagged with its location.
			GameObject go = Child(inBody, inName, inPosition);
			Rigidbody rb = go.AddComponent<Rigidbody>();
			T collider = go.AddComponent<T>();
			inShape(collider);
			outCollider = collider;
			StandIn.Set(go.AddComponent<HumanImpactMeter>(), "m_Location", inLocation);
			return rb;
		}

		static private Transform Target(HumanTargetsRig inRig, string inName, Vector3 inPosition)
		{
			GameObject go = Child(inRig.gameObject, inName, inPosition);
			// Each target is a kinematic body carrying a ConfigurableJoint left at its defaults.
			go.AddComponent<Rigidbody>().isKinematic = true;
			go.AddComponent<ConfigurableJoint>();
			return go.transform;
		}

		static private GameObject Child(GameObject inParent, string inName, Vector3 inLocalPosition)
		{
			GameObject go = new GameObject(inName);
			// Parenting with worldPositionStays false keeps the new object's local values, and the
			// local position is then set on top of them.
			go.transform.SetParent(inParent.transform, false);
			go.transform.localPosition = inLocalPosition;
			return go;
		}
	}
}
