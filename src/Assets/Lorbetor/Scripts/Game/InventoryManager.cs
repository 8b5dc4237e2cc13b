/*
 * Holds one lock state table per inventory and keeps the tables saved in the player's folder. On
 * Awake, each asset of the locked groups gets a Locked default, then the states saved in the file
 * are applied, and only after that is a save made on every change. Two temporary layers sit over
 * the saved states. Featuring records each asset's state before setting Featured and can put that
 * state back. Sandbox mode snapshots all tables, unlocks everything and has saves write the
 * snapshot, so the unlocks never reach the file. The manager also builds 3D icons for parts and
 * constructs, one per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BeauCast;
using BeauData;
using BeauRoutine;
using BeauUtil;
using UnityEngine;

namespace Lorbetor {
	/// <summary>
	/// The inventories: their databases, the lock state of their assets, and what is shared by their UIs
	/// (3D icons of the assets, meshes of resized parts). Lock states are saved in the player's folder.
	/// </summary>
	[ResourcePrefab("Singletons/InventoryManager")]
	public class InventoryManager : Singleton<InventoryManager> {
		/// <summary>
		/// Both sandbox switches broadcast ReloadAllInventories after they have changed every
		/// table.
		/// </summary>
		static public class Message {
			/// <summary>
			/// Every inventory UI reloads its assets.
			/// </summary>
			static public readonly MsgType ReloadAllInventories = MsgType.Declare("InventoryManager.ReloadAllInventories").Immediate();
		}

		/// <summary>
		/// Name of the file holding the lock states, in the player's folder.
		/// </summary>
		public const string LockStatesFileName = "Inventory.dat";

		#region Inspector

		[SerializeField] private PartsDatabase m_PartsDatabase = null;
		[SerializeField] private ConstructsDatabase m_ConstructsDatabase = null;
		[SerializeField] private PropsDatabase m_PropsDatabase = null;

		/// <summary>
		/// Only ApplyDefaultStates reads this, during Awake, so a later change to it does not reach
		/// the tables.
		/// </summary>
		[SerializeField, Tooltip("Assets locked until a challenge unlocks their group")] private InventoryGroup[] m_LockedGroups = new InventoryGroup[0];

		/// <summary>
		/// This is an optional parent for the icon objects; when it is unassigned,
		/// EnsureModelIconRoot creates an inactive one on first use.
		/// </summary>
		[SerializeField] private Transform m_ModelIconRoot = null;

		#endregion // Inspector

		/// <summary>
		/// Lock states saved by the player.
		/// </summary>
		private class SavedLockStates : ISerializedObject, ISerializedVersion {
			public LockStateTable parts;
			public LockStateTable constructs;
			public LockStateTable props;

			public ushort Version { get { return 1; } }

			/// <summary>
			/// Each table is written as a named object, and LoadLockStates skips any table that
			/// reads back as null.
			/// </summary>
			public void Serialize(Serializer ioSerializer) {
				ioSerializer.Object("parts", ref parts);
				ioSerializer.Object("constructs", ref constructs);
				ioSerializer.Object("props", ref props);
			}
		}

		private LockStateTable m_PartsLockStates = new LockStateTable();
		private LockStateTable m_ConstructsLockStates = new LockStateTable();
		private LockStateTable m_PropsLockStates = new LockStateTable();

		/// <summary>
		/// The cache is created lazily by modelIconCache, so the icon root is only made once icons
		/// are used.
		/// </summary>
		private ModelIconCache m_ModelIconCache;
		private ResizeCache m_ResizeCache = new ResizeCache();
		private bool m_IconsPrewarmed;

		private bool m_SandboxMode;
		/// <summary>
		/// Snapshots of the three tables, taken when sandbox mode starts. They are set only while
		/// m_SandboxMode is true, and they are what gets saved then and what gets restored at the
		/// end.
		/// </summary>
		private Dictionary<int, LockState> m_PreSandboxParts;
		private Dictionary<int, LockState> m_PreSandboxConstructs;
		private Dictionary<int, LockState> m_PreSandboxProps;

		/// <summary>
		/// Holds the states assets had before being featured, keyed by inventory and hash id. The
		/// first state recorded for an asset is kept until it is restored or cleared.
		/// </summary>
		private readonly Dictionary<InventoryItemHashID, LockState> m_OldFeaturedStates = new Dictionary<InventoryItemHashID, LockState>();

		#region Accessors

		public PartsDatabase partsDatabase { get { return m_PartsDatabase; } }
		public ConstructsDatabase constructsDatabase { get { return m_ConstructsDatabase; } }
		public PropsDatabase propsDatabase { get { return m_PropsDatabase; } }

		public LockStateTable partsLockStateTable { get { return m_PartsLockStates; } }
		public LockStateTable constructsLockStateTable { get { return m_ConstructsLockStates; } }
		public LockStateTable propsLockStateTable { get { return m_PropsLockStates; } }

		/// <summary>
		/// 3D icons of the assets, by asset id.
		/// </summary>
		public ModelIconCache modelIconCache {
			get {
				if (m_ModelIconCache == null)
					m_ModelIconCache = new ModelIconCache(EnsureModelIconRoot());
				return m_ModelIconCache;
			}
		}

		/// <summary>
		/// Meshes of resized parts.
		/// </summary>
		public ResizeCache resizeCache { get { return m_ResizeCache; } }

		/// <summary>
		/// If every asset is unlocked for a sandbox.
		/// </summary>
		public bool isSandboxMode { get { return m_SandboxMode; } }

		/// <summary>
		/// The database of an inventory (cosmetics are parts).
		/// </summary>
		public InventoryDatabase GetDatabase(InventoryID inInventory) {
			switch (inInventory) {
				case InventoryID.Parts:
				case InventoryID.Cosmetics:
					return m_PartsDatabase;
				case InventoryID.Constructs:
					return m_ConstructsDatabase;
				case InventoryID.Props:
					return m_PropsDatabase;
				// An unknown inventory gives null.
				default:
					return null;
			}
		}

		/// <summary>
		/// The lock states of an inventory (cosmetics are parts).
		/// </summary>
		public LockStateTable GetLockStateTable(InventoryID inInventory) {
			switch (inInventory) {
				case InventoryID.Parts:
				case InventoryID.Cosmetics:
					return m_PartsLockStates;
				case InventoryID.Constructs:
					return m_ConstructsLockStates;
				case InventoryID.Props:
					return m_PropsLockStates;
				// The callers in this class use ?. or a null check on this result, so items of an
				// inventory with no table are skipped.
				default:
					return null;
			}
		}

		/// <summary>
		/// Platforms whose assets are offered on the given platform mode.
		/// </summary>
		static public AssetPlatformMode GetAssetPlatform(PlatformMode inMode) {
			// Only the three VR modes map to VR assets; every other value falls to the default and
			// gets the desktop set.
			switch (inMode) {
				case PlatformMode.VR:
				case PlatformMode.ExperimentalVR:
				case PlatformMode.HandheldVR:
					return AssetPlatformMode.VR;
				default:
					return AssetPlatformMode.Desktop;
			}
		}

		#endregion // Accessors

		#region Unity Events

		protected override void Awake() {
			base.Awake();
			// A duplicate instance that is not the registered singleton stops here, so only one
			// object loads the file and subscribes the saves.
			if (!ReferenceEquals(I, this))
				return;

			// Defaults come first and the saved file second, so a saved state overrides the Locked
			// default of its asset. With no file, the defaults stand.
			ApplyDefaultStates();
			LoadLockStates();

			// The saves are subscribed only after loading, so change events raised while defaults
			// and saved states are applied do not write the file back.
			m_PartsLockStates.onChanged += SaveLockStates;
			m_ConstructsLockStates.onChanged += SaveLockStates;
			m_PropsLockStates.onChanged += SaveLockStates;
		}

		protected override void OnDestroy() {
			if (m_ResizeCache != null)
				m_ResizeCache.Clear();
			base.OnDestroy();
		}

		#endregion // Unity Events

		#region Lock States

		private void ApplyDefaultStates() {
			// Null groups and null items are skipped, and items whose inventory has no table are
			// ignored through the null-conditional call.
			if (m_LockedGroups == null)
				return;

			for (int i = 0; i < m_LockedGroups.Length; ++i) {
				InventoryGroup group = m_LockedGroups[i];
				if (!group)
					continue;
				foreach (InventoryMetadata item in group.items) {
					if (item)
						GetLockStateTable(item.inventoryId)?.SetDefaultState(item.hashId, LockState.Locked);
				}
			}
		}

		static private string LockStatesPath {
			// The file lives in the profile folder, so each Steam user has separate lock states;
			// without Steam it sits in the data folder.
			get { return IOUtil.ProfileDirectory + "/" + LockStatesFileName; }
		}

		private void LoadLockStates() {
			string path = LockStatesPath;
			// A missing, unreadable or empty file leaves the tables at their defaults without an
			// error.
			if (!File.Exists(path))
				return;

			SavedLockStates saved = null;
			if (!Serializer.ReadFile(ref saved, path, Serializer.Format.AutoDetect, null) || saved == null)
				return;

			// Each table is restored from a copy of the states read, and a table absent from the
			// file keeps its defaults.
			if (saved.parts != null)
				m_PartsLockStates.RestoreStates(saved.parts.CopyStates());
			if (saved.constructs != null)
				m_ConstructsLockStates.RestoreStates(saved.constructs.CopyStates());
			if (saved.props != null)
				m_PropsLockStates.RestoreStates(saved.props.CopyStates());
		}

		/// <summary>
		/// Saves the lock states; in sandbox mode, the ones from before it.
		/// </summary>
		public void SaveLockStates() {
			// In sandbox mode, fresh tables are built from the snapshots, so the all-unlocked
			// states are never written. For example, a part that was Locked before the sandbox is
			// saved as Locked even while it shows Unlocked.
			SavedLockStates saved = new SavedLockStates() {
				parts = m_SandboxMode ? TableOf(m_PreSandboxParts) : m_PartsLockStates,
				constructs = m_SandboxMode ? TableOf(m_PreSandboxConstructs) : m_ConstructsLockStates,
				props = m_SandboxMode ? TableOf(m_PreSandboxProps) : m_PropsLockStates,
			};
			// The file is written in Binary format. SaveData logs a failed write, and its false
			// result is not checked here.
			IOUtil.SaveData(saved, LockStatesPath, Serializer.Format.Binary);
		}

		/// <summary>
		/// A null snapshot gives an empty table rather than null, so the saved object always has
		/// all three tables.
		/// </summary>
		static private LockStateTable TableOf(Dictionary<int, LockState> inStates) {
			LockStateTable table = new LockStateTable();
			if (inStates != null)
				table.RestoreStates(inStates);
			return table;
		}

		/// <summary>
		/// Sets the state of every asset of the group.
		/// </summary>
		public void SetLockState(InventoryGroup inGroup, LockState inState) {
			// Unlike UnlockInventoryGroup, this overwrites every item's state, whatever it was.
			if (!inGroup)
				return;
			foreach (InventoryMetadata item in inGroup.items) {
				if (item)
					GetLockStateTable(item.inventoryId)?.SetState(item, inState);
			}
		}

		/// <summary>
		/// Unlocks the group's locked assets: they become gifts to open.
		/// </summary>
		public void UnlockInventoryGroup(InventoryGroup inGroup) {
			if (!inGroup)
				return;
			foreach (InventoryMetadata item in inGroup.items) {
				if (!item)
					continue;
				LockStateTable table = GetLockStateTable(item.inventoryId);
				// Only Locked assets change, so an asset already Unlocked, Featured or GiftLocked
				// keeps its state. Unlocking a group a second time therefore does nothing.
				if (table != null && table.GetState(item) == LockState.Locked)
					table.SetState(item, LockState.GiftLocked);
			}
		}

		#endregion // Lock States

		#region Featured

		/// <summary>
		/// Features the group's assets for the current challenge, keeping their states to restore.
		/// </summary>
		public void SetFeaturedGroup(InventoryGroup inGroup) {
			if (!inGroup)
				return;
			foreach (InventoryMetadata item in inGroup.items) {
				if (!item)
					continue;
				LockStateTable table = GetLockStateTable(item.inventoryId);
				if (table == null)
					continue;
				// The key pairs the inventory with the hash id, because each inventory keeps its
				// own table.
				InventoryItemHashID key = new InventoryItemHashID(item.inventoryId, item.hashId);
				// The state is recorded only the first time, so featuring a Locked part twice
				// still keeps Locked, not Featured, as the state to restore.
				if (!m_OldFeaturedStates.ContainsKey(key))
					m_OldFeaturedStates.Add(key, table.GetState(item));
				table.SetState(item, LockState.Featured);
			}
		}

		/// <summary>
		/// Gives the featured assets back the states they had before.
		/// </summary>
		public void RestoreOldFeaturePartValues() {
			foreach (var pair in m_OldFeaturedStates)
				GetLockStateTable(pair.Key.inventoryId)?.SetState(pair.Key.hashId, pair.Value);
			// The record is cleared after restoring, so a second call does nothing.
			m_OldFeaturedStates.Clear();
		}

		/// <summary>
		/// Forgets the states the featured assets had before.
		/// </summary>
		public void ClearOldFeaturedPartValues() {
			// Unlike RestoreOldFeaturePartValues, this leaves the featured assets at Featured and
			// only drops the record.
			m_OldFeaturedStates.Clear();
		}

		#endregion // Featured

		#region Sandbox

		/// <summary>
		/// Unlocks every asset until the sandbox ends.
		/// </summary>
		public void SwitchToSandboxMode() {
			// A second call returns here, so the snapshot from the first call is never overwritten
			// with unlocked states.
			if (m_SandboxMode)
				return;

			// The snapshots are taken before anything is unlocked, and the flag is set before the
			// unlocks, so any save raised by those changes writes the snapshots.
			m_PreSandboxParts = m_PartsLockStates.CopyStates();
			m_PreSandboxConstructs = m_ConstructsLockStates.CopyStates();
			m_PreSandboxProps = m_PropsLockStates.CopyStates();
			m_SandboxMode = true;

			UnlockAll(m_PartsLockStates, m_PartsDatabase);
			UnlockAll(m_ConstructsLockStates, m_ConstructsDatabase);
			UnlockAll(m_PropsLockStates, m_PropsDatabase);

			Messenger.Root.Broadcast(Message.ReloadAllInventories);
		}

		/// <summary>
		/// Gives every asset back the state it had before the sandbox.
		/// </summary>
		public void SwitchFromSandboxMode() {
			if (!m_SandboxMode)
				return;

			// The flag is cleared before restoring, so saves raised by the restore write the live
			// tables again; the snapshots are dropped afterwards.
			m_SandboxMode = false;
			m_PartsLockStates.RestoreStates(m_PreSandboxParts);
			m_ConstructsLockStates.RestoreStates(m_PreSandboxConstructs);
			m_PropsLockStates.RestoreStates(m_PreSandboxProps);
			m_PreSandboxParts = m_PreSandboxConstructs = m_PreSandboxProps = null;

			Messenger.Root.Broadcast(Message.ReloadAllInventories);
		}

		static private void UnlockAll<TNode, TAsset>(LockStateTable inTable, InventoryDatabase<TNode, TAsset> inDatabase)
			where TNode : TreeNode<TAsset>, new()
			where TAsset : InventoryMetadata {
			if (inDatabase == null)
				return;
			IReadOnlyList<TNode> nodes = inDatabase.assetNodes;
			for (int i = 0; i < nodes.Count; ++i) {
				TAsset asset = nodes[i] != null ? nodes[i].data : null;
				// Only Locked assets are unlocked, so GiftLocked and Featured assets keep their
				// states. Null nodes and null assets are skipped.
				if (asset && inTable.GetState(asset) == LockState.Locked)
					inTable.SetState(asset, LockState.Unlocked, true);
			}
		}

		#endregion // Sandbox

		#region Pools

		private Transform EnsureModelIconRoot() {
			if (!m_ModelIconRoot) {
				// The root is parented without keeping its world position and made inactive, so
				// the icon objects under it are not active in the scene.
				GameObject root = new GameObject("ModelIcons");
				root.transform.SetParent(transform, false);
				root.SetActive(false);
				m_ModelIconRoot = root.transform;
			}
			return m_ModelIconRoot;
		}

		/// <summary>
		/// Makes the 3D icons of every part and construct, over frames.
		/// </summary>
		public Future<bool> PrewarmPools(MonoBehaviour inHost) {
			// Without a host, the routine runs on the manager itself.
			return Future.CreateLinked<bool>(PrewarmRoutine, inHost != null ? inHost : this);
		}

		private IEnumerator PrewarmRoutine(Future<bool> ioFuture) {
			// Icons are built only once; later calls complete at once with true.
			if (m_IconsPrewarmed) {
				ioFuture.Complete(true);
				yield break;
			}

			ModelIconCache cache = modelIconCache;
			Transform root = EnsureModelIconRoot();

			List<PartMetadata> parts = new List<PartMetadata>();
			List<ConstructMetadata> constructs = new List<ConstructMetadata>();
			// AssetPlatformMode.All means icons are built for the assets of every platform, not
			// only the current one.
			if (m_PartsDatabase != null)
				m_PartsDatabase.FindEnabledAssets(parts, AssetPlatformMode.All);
			if (m_ConstructsDatabase != null)
				m_ConstructsDatabase.FindEnabledAssets(constructs, AssetPlatformMode.All);

			// Progress is done divided by total: with 3 parts and 1 construct it reports 0.25,
			// 0.5, 0.75 and 1. With no assets both loops are skipped, so a total of 0 is never
			// divided by.
			int total = parts.Count + constructs.Count;
			int done = 0;

			for (int i = 0; i < parts.Count; ++i) {
				PartMetadata part = parts[i];
				// Parts without a prefab get no icon but still count toward progress.
				if (part.prefab) {
					PartModelIcon icon = new PartModelIcon();
					icon.Init(part, root);
					cache.Cache(part.id, icon);
				}
				ioFuture.SetProgress((float) ++done / total);
				// Yielding after each asset spreads the icon building over frames, one asset per
				// frame.
				yield return null;
			}

			for (int i = 0; i < constructs.Count; ++i) {
				ConstructMetadata construct = constructs[i];
				ConstructModelIcon icon = new ConstructModelIcon();
				icon.Init(construct, root);
				cache.Cache(construct.id, icon);
				ioFuture.SetProgress((float) ++done / total);
				yield return null;
			}

			// The flag is set only after every icon is built, so a run that was stopped partway
			// builds every icon again on the next call.
			m_IconsPrewarmed = true;
			ioFuture.Complete(true);
		}

		#endregion // Pools
	}
}
