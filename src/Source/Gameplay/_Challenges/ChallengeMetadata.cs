/*
 * Asset describing one challenge: its scene, localized title and description, art, tutorials,
 * gameplay settings, music and objectives. The id is stored as a string and parsed into a Guid
 * each time the asset is deserialized. Objectives are exposed through a read-only interface list
 * built on first access. Some fields carry ChallengeTagConditional to tie them to a challenge tag,
 * and the title doubles as the node's display name in a tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Algebraic;
using BeauUtil;
using I2.Loc;
using RuleScript.Data;
using Lorbetor.Scripting;
using UnityEngine;
using UnityEngine.Serialization;

namespace Lorbetor
{
    [CreateAssetMenu(menuName = "Lorbetor/Metadata/Challenge Metadata", fileName = "ChallengeMetadata")]
    public class ChallengeMetadata : ScriptableObject, ITreeNodeData, ISerializationCallbackReceiver
    {
        #region Types

        /// <summary>
        /// Serializable objective entry; its id, info and secret flag are read-only in the
        /// inspector but can be set through their properties.
        /// </summary>
        [Serializable]
        public struct Objective : IChallengeObjectiveMetadata
        {
            [SerializeField, ReadOnly] private RSEntityId m_Id;
            [SerializeField, ReadOnly] private RSObjectiveInfo m_Info;
            [SerializeField, ReadOnly] private bool m_IsSecret;
           
            public InventoryGroup unlockGroup;

            public RSEntityId id
            {
                get { return m_Id; }
                set { m_Id = value; }
            }

            public RSObjectiveInfo info
            {
                get { return m_Info; }
                set { m_Info = value; }
            }

            public bool isSecret
            {
                get { return m_IsSecret; }
                set { m_IsSecret = value; }
            }

            /// <summary>
            /// Read-only alias of the public unlockGroup field.
            /// </summary>
            public InventoryGroup UnlockGroup
            {
                get {return unlockGroup;}
            }
        }

        #endregion // Types

        [SerializeField, ReadOnly] private string m_Id;
        /// <summary>
        /// FormerlySerializedAs lets assets saved under the old field name still load into this
        /// field; the same applies to m_Scene.
        /// </summary>
        [SerializeField, FormerlySerializedAs("m_Type")] private ChallengeTag m_ChallengeTag;
        [SerializeField] private Sprite m_Thumbnail = null;
        [SerializeField] private Texture2D m_PreviewTexture = null;
        [SerializeField, FormerlySerializedAs("m_ScenePath")] private ScenePath m_Scene = default;

        [SerializeField] private I2.Loc.LocalizedString m_LocTitle = null;
        [SerializeField] private I2.Loc.LocalizedString m_LocDescription = null;

        [SerializeField] private TutorialMetadata m_DesktopTutorial = null;
        [SerializeField] private TutorialMetadata m_VRTutorial = null;

        /// <summary>
        /// Tagged for Coding challenges; the tooltip states where the named robot files must be
        /// placed.
        /// </summary>
        [SerializeField, ChallengeTagConditional(ChallengeTag.Coding), Tooltip("Files must be located in /StreamingAssets/Robots/LorbetorRepair/")] private StringOption m_preloadedRobotNameOption = null;
        /// <summary>
        /// Tagged for Normal challenges, as is m_OnChallengeCompleteTag.
        /// </summary>
        [SerializeField, ChallengeTagConditional(ChallengeTag.Normal)] private InventoryGroupOption m_FeaturedGroupOption = null;

        [SerializeField] private GameplaySettings m_GameplaySettings = null;
        [SerializeField] private ChallengeMusicEvents m_MusicEvents = default;

        [SerializeField, Tooltip("Cached through cooking system."), NonReorderable] private Objective[] m_Objectives = null;
        
        [SerializeField, ChallengeTagConditional(ChallengeTag.Normal)] private RobotTag m_OnChallengeCompleteTag;

        /// <summary>
        /// Derived from m_Id in OnAfterDeserialize; if m_Id does not parse, it keeps its previous
        /// value, which is the empty Guid on first load.
        /// </summary>
        private Guid m_Guid;
        /// <summary>
        /// View over m_Objectives that is built lazily; see objectives.
        /// </summary>
        private IReadOnlyList<IChallengeObjectiveMetadata> m_ObjectivesRO;

        public ChallengeTag challengeTag
        {
            get { return m_ChallengeTag; }
        }

        #region ITreeNodeData

        string ITreeNodeData.displayName
        {
            get { return m_LocTitle.ToString(); }
        }

        bool ITreeNodeData.isLeafData
        {
            get { return true; }
        }

        /// <summary>
        /// Renaming the tree node changes the localization term of the title, so both title and
        /// displayName follow it.
        /// </summary>
        void ITreeNodeData.SetDisplayNameKey(string inNameKey)
        {
            m_LocTitle.mTerm = inNameKey;
        }

        string ITreeNodeData.GetDisplayNameKey()
        {
            return m_LocTitle.mTerm;
        }

        #endregion // ITreeNodeData

        public ScenePath scene
        {
            get { return m_Scene; }
        }

        public TutorialMetadata desktopTutorial
        {
            get { return m_DesktopTutorial; }
        }

        public TutorialMetadata vrTutorial
        {
            get { return m_VRTutorial; }
        }

        /// <summary>
        /// Returns the inventory group that this challenge features.
        /// </summary>
        public InventoryGroupOption featuredGroupOption
        {
            get { return m_FeaturedGroupOption; }
        }

        public StringOption preloadedRobotNameOption {
            get { return m_preloadedRobotNameOption; }
        }

        // Returns the robot tag applied when the challenge is completed.
        public RobotTag GetRobotTag() { return m_OnChallengeCompleteTag; }

        public Guid id
        {
            get { return m_Guid; }
        }

        public string title
        {
            get { return m_LocTitle.ToString(); }
        }

        public string description
        {
            get { return m_LocDescription.ToString(); }
        }

        public Sprite thumbnail
        {
            get { return m_Thumbnail; }
        }

        public Texture2D previewTexture
        {
            get { return m_PreviewTexture; }
        }

        public GameplaySettings gameplaySettings
        {
            get { return m_GameplaySettings; }
        }

        public ChallengeMusicEvents musicEvents
        {
            get { return m_MusicEvents; }
        }

        public IReadOnlyList<IChallengeObjectiveMetadata> objectives
        {
            get {
                // Built only once, and each struct is copied into the interface array, so later
                // changes to m_Objectives are not seen by this list.
                if (m_ObjectivesRO == null)
                {
                    IChallengeObjectiveMetadata[] objCopies = new IChallengeObjectiveMetadata[m_Objectives.Length];
                    for (int i = 0, len = objCopies.Length; i < len; ++i)
                    {
                        objCopies[i] = m_Objectives[i];
                    }
                    m_ObjectivesRO = new ReadOnlyCollection<IChallengeObjectiveMetadata>(objCopies);
                }
                return m_ObjectivesRO;
            }
        }

        private void Awake() {
            // Reorders and separates this challenge's bit thresholds whenever the asset wakes.
            gameplaySettings.ValidateBitThresholds();
        }

        #region ISerializationCallbackReceiver

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // new Guid throws on a null or malformed id; the exception is only logged, so
            // deserialization continues.
            try {
                m_Guid = new Guid(m_Id);
            } catch(Exception e) {
                Debug.LogWarning(e.Message);
            }
        }

        /// <summary>
        /// Nothing needs writing back, because m_Id is the serialized source and m_Guid is derived
        /// from it.
        /// </summary>
        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        #endregion // ISerializationCallbackReceiver
    }
}
