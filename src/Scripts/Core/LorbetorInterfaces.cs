/*
 * Core contracts shared across the game: UI items and controls, joints, inventory, hands, players,
 * selection, sessions, scripting hosts and state arbitration. Most are capability interfaces that
 * classes implement so other code can use them without knowing the concrete type. A few, such as
 * IPartData and ISelectable, build on IRuntimeData, so each instance also carries a runtimeId.
 */
using System;
using System.Collections.Generic;
using Algebraic;
using BeauData;
using BeauRoutine;
using RuleScript.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Lorbetor.Materials;

namespace Lorbetor
{
	public interface IBadgedItem
	{
		bool interactable { get; }
		BadgeNode node { get; }
		Selectable selectable { get; }
		Tooltip tooltip { get; }
		Option<Toggle> isToggle { get; }
		event ValidateDelegate validate;
		void SetIcon(Sprite inIcon);
		void SetText(string inText);
		void ValidateItem();
	}

	public interface IBuildJoint
	{
		JointRelationship relationship { get; }
		JointType jointType { get; }
		/// <summary>
		/// The preferSubpart default of true applies only when the call goes through IBuildJoint,
		/// because C# takes default values from the static type at the call site.
		/// </summary>
		Part GetPartA(bool preferSubpart = true);
		Part GetPartB(bool preferSubpart = true);
		Transform transform { get; }
		BuildJoint.State state { get; set; }
		JointPreset preset { get; }
		bool createsJoint { get; }
		ConfigurableJoint liveJoint { get; set; }
	}

	public interface IChallengeObjectiveMetadata
	{
		RSEntityId id { get; }
		Lorbetor.Scripting.RSObjectiveInfo info { get; }
		bool isSecret { get; }
		InventoryGroup UnlockGroup { get; }
	}

	public interface IClawGrabbable
	{
		void OnGrab(Claw inGrabber);
		void OnRelease(Claw inGrabber);
	}

	public interface ICopyPasteHandler
	{
		void Copy();
		void Paste();
	}

	public interface ICopyPasteInputsHandler
	{
		void CopyInputs(bool inReverse);
		void PasteInputs(bool inReverse);
	}

	public interface IDynamicFloatProperty
	{
		float LowestDynamicMax { get; }
		float HighestDynamicMax { get; }
		string key { get; }
		float GetAdjustedFloatValue(float inValue);
		bool SetNewMaxFloatValue(float inValue, Property<float> property);
	}

	public interface IEditHandle
	{
		void Deregister();
	}

	public interface IFileBrowserSource
	{
		/// <summary>
		/// Fills a list the caller supplies instead of returning a new one, so one list can be
		/// reused across calls.
		/// </summary>
		void GetFiles(List<FileBrowser.FileInfo> outFiles);
		/// <summary>
		/// The preview is handed over by calling setPreview with a Texture, which gives back a
		/// FileItem, rather than by a return value.
		/// </summary>
		void GetPreview(string inPath, Func<Texture, FileItem> setPreview);
	}

	public interface IFilterData<FilterType>
	{
		FilterType Filter { get; }
		I2.Loc.LocalizedString Description { get; }
		Color PrimaryColor { get; }
		Color AltColor { get; }
		bool ShowAsTag { get; }
	}

	public interface IGear
	{
		float radius { get; }
		bool isLinear { get; }
	}

	public interface IHandAttachHandler
	{
		void OnAttachedToHand(Hand inHand);
		void OnDetachedFromHand(Hand inHand);
		void HandAttachedUpdate(Hand inHand);
		void OnHandFocusAcquired(Hand inHand);
		void OnHandFocusLost(Hand inHand);
	}

	public interface IHandHoverHandler
	{
		void OnHandHoverBegin(Hand inHand);
		void OnHandHoverEnd(Hand inHand);
		void HandHoverUpdate(Hand inHand);
	}

	/// <summary>
	/// Deriving from IEventSystemHandler lets Unity's ExecuteEvents find and call implementers on
	/// GameObjects.
	/// </summary>
	public interface IHoverToolProvider : IEventSystemHandler
	{
		VRTool GetHoverTool();
	}

	public interface IIKTransmitter
	{
		Vector3 GetIKGoal();
	}

	public interface IIncrementHandler
	{
		void Increment();
		void Decrement();
	}

	public interface IInventoryButton
	{
		bool isSelected { get; set; }
		bool isDragging { get; }
		Image icon { get; }
		Part Spawn(Hand inHand);
		void ResetIcon();
		IInventoryMetadata metadata { get; }
	}

	/// <summary>
	/// Generic over the flag enum and the asset type, so the same filter operations work for any
	/// pairing of the two.
	/// </summary>
	public interface IInventoryFilter<FilterFlagsT, AssetT>
	{
		bool Filter(AssetT inAsset);
		float maxCost { get; set; }
		float maxMass { get; set; }
		bool GetFlag(FilterFlagsT inFlag);
		void SetFlag(FilterFlagsT inFlag, bool inOn);
		void SetToDefault();
		void SetToAll();
		void SetToNone();
		bool IsAll();
		bool IsNone();
		bool IsDefault();
	}

	public interface IInventoryUI
	{
		GameObject gameObject { get; }
		bool hideLockedItems { get; set; }
		void ReloadAll();
		void ReloadCategories();
		void SetVisible(bool inVisible);
	}

	public interface IItemViewSource
	{
		int GetItemCount();
		ItemViewItemInfo GetItem(int index);
		void RecycleItem(RectTransform itemRect, object userData);
	}

	public interface IListItemStyle
	{
		string name { get; }
		Sprite icon { get; }
	}

	public interface IModelIcon
	{
		Bounds bounds { get; }
		GameObject model { get; }
		void SetPlatformMode(PlatformMode inMode);
		void SetProperties(IIconProperties iconProperties);
		bool checkedOut { get; }
		void OnCheckOut();
		void OnReturn();
	}

	public interface INoseyPropertyControl
	{
		void RecievePart(Part part);
	}

	public interface IOutOfBoundsHandler
	{
		void OnOutOfBounds();
	}

	/// <summary>
	/// Combines runtime identity, equality against other IPartData, and the serialization and
	/// version interfaces, so implementers must provide all four.
	/// </summary>
	public interface IPartData : IRuntimeData, IEquatable<IPartData>, ISerializedObject, ISerializedVersion
	{
		int hashId { get; }
		Vector3 position { get; }
		Quaternion rotation { get; }
		Vector3Int resizerSize { get; }
		IConfigurableData properties { get; }
		IControllableData controllable { get; }
		string ThemeId { get; }
		MassVariantTag massVariantTag { get; }
		LorbetorMaterialOverrideData MaterialOverrideData { get; }
	}

	public interface IPlayer
	{
		Transform cameraTransform { get; }
		Transform transform { get; }
		/// <summary>
		/// Exposed as IReadOnlyList, so callers cannot add or remove hands through this interface.
		/// </summary>
		IReadOnlyList<Hand> hands { get; }
		IPlayerUI playerUI { get; }
		bool inTheatreMode { get; }
		void ActivatePlayer();
		void DeactivatePlayer();
		void StartTheaterMode(Camera inTheatreCamera);
		void EndTheaterMode(Camera inTheatreCamera);
	}

	public interface IPlayerUI
	{
		PartsUI partsUI { get; }
		ConstructsUI constructsUI { get; }
		PropertiesTabUI propertiesUI { get; }
		ControlsTabUI controlsUI { get; }
		ObjectivesUI objectivesUI { get; }
		TutorialUI tutorialUI { get; }
		UnlockUI unlockUI { get; }
		ResultsUI resultsUI { get; }
		PauseMenuUI pauseUI { get; }
		BadgeNodeManager badgeNodeManager { get; }
		RectTransform viewRect { get; }
	}

	/// <summary>
	/// Preload gets a MonoBehaviour host and returns a Future&lt;bool&gt; that completes later,
	/// instead of a direct result.
	/// </summary>
	public interface IPreloader
	{
		int preloadPriority { get; }
		Future<bool> Preload(MonoBehaviour inHost);
	}

	public interface IPropertyControl
	{
		TextMeshProUGUI label { get; }
		Tooltip tooltip { get; }
		LayoutElement layoutElement { get; }
		RectTransform rectTransform { get; }
	}

	/// <summary>
	/// Together with IWriteOnlyReference&lt;T&gt;, splits one val into a read side and a write
	/// side, so code can be given only the access it needs.
	/// </summary>
	public interface IReadonlyReference<T>
	{
		T val { get; }
	}

	public interface IRuntimeData
	{
		uint runtimeId { get; }
	}

	/// <summary>
	/// Declares runtimeId itself instead of inheriting IRuntimeData, so implementers do not become
	/// IRuntimeData through this interface; only T must be IRuntimeData.
	/// </summary>
	public interface IRuntimeDataEquatable<T> where T : IRuntimeData
	{
		uint runtimeId { get; }
		bool DataEquals(T inData);
	}

	public interface IScoopHandler
	{
		void OnScoop();
		void OnDump();
	}

	public interface IScriptHost
	{
		void AssignScript(robocode.ScriptHandle handle);
		void UnassignScript();
	}

	public interface IScriptHubControllable
	{
		IScriptHost host { get; }
	}

	/// <summary>
	/// Extends IRuntimeData, so each selectable has a runtimeId alongside its selection flag and
	/// owning Robot.
	/// </summary>
	public interface ISelectable : IRuntimeData
	{
		bool isSelected { get; set; }
		Robot robot { get; }
	}

	public interface ISession
	{
		void BeginSession();
		void EndSession();
		void AbortSession();
	}

	public interface IShiftSelect
	{
		void ShiftSelect();
		bool isShiftSelecting { get; }
		void ControlSelect();
		bool isControlSelecting { get; }
		bool isSelected { get; }
	}

	public interface IShutdownObserver
	{
		void EnterShutdownMode();
		void ShowShutdownBar();
		void HideShutdownBar();
		void ShutdownProgressChanged(float inPercent);
	}

	public interface ISnapZonePreview
	{
		void UpdateHighlights();
		void FreeHighlights();
		/// <summary>
		/// Returns a nullable ZoneData, so callers check HasValue first; GetHighlights fills a
		/// caller-owned list rather than allocating one.
		/// </summary>
		ZoneData? GetReferenceTransform(Collider snapCollider);
		void GetHighlights(List<SnapHighlight> outHighlights);
	}

	public interface IStateArbiter<T>
	{
		QuickOption<T> currentState { get; }
		/// <summary>
		/// AddPermanentState returns no handle, so the caller has nothing to pass to RemoveState
		/// later; the other add methods use a handle for removal or replacement.
		/// </summary>
		void AddPermanentState(T inValue, StateArbiter.Priority inPriority = StateArbiter.Priority.Neutral);
		void AddStateWithHandle(T inValue, StateArbiter<T>.Handle inHandle);
		void AddTemporaryState(T inValue, out StateArbiter<T>.Handle outHandle, StateArbiter.Priority inPriority = StateArbiter.Priority.Neutral);
		StateArbiter<T>.Handle CreateHandle(StateArbiter.Priority inPriority = StateArbiter.Priority.Neutral);
		void RemoveState(StateArbiter<T>.Handle inHandle);
		void ReplaceState(T inValue, StateArbiter<T>.Handle inHandle, QuickOption<StateArbiter.Priority> inNewPriority);
	}

	public interface ITrashable
	{
		bool isTrashable { get; }
		void OnWillTrash();
		void Trash();
		Vector3 trashAnchor { get; }
	}

	public interface IUsable
	{
		void Use(float inValue);
	}

	public interface IWriteOnlyReference<T>
	{
		T val { set; }
	}
}
