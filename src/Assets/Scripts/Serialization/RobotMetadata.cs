/*
 * Describes a saved robot apart from its body: name, part ids, scripted flag, transmitters,
 * workshop and creator ids, tags and a PNG preview. It is built from RobotData through the
 * constructor, or filled by Serialize, which gates each field on the stored object version so
 * older saves still load. The preview goes through two stages: LoadPreviewFromFile or
 * SetPreviewData fills the raw bytes, then LoadPreviewToTexture2D decodes them into a texture and
 * drops the bytes. Tags live in a Guid set and are turned into strings only while serializing.
 */
using System;
using System.Collections.Generic;
using BeauData;
using FilamentUI.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace Lorbetor
{
    public class RobotMetadata : ISerializedObject, ISerializedVersion
    {
        public const int PreviewSize = 512;
        public const int PreviewAntialiasing = 4;

        private string m_Name;
        public string description;
        private byte[] m_PreviewData;
        /// <summary>
        /// Hash ids of the non-null parts, in part order; stays null when the metadata was built
        /// from null robot data or read from a save older than version 3.
        /// </summary>
        private int[] m_PartIds;
        private bool m_IsScripted = false;
        private ulong m_WorkshopID;
        private ulong m_CreatorID;
        private bool m_IsSubscription;
        private string m_creatorProfileName;
        /// <summary>
        /// Scratch list of Guid strings used only inside Serialize; m_TagGuids holds the real tags.
        /// </summary>
        private List<string> m_TagIDs = new List<string>();
        private HashSet<Guid> m_TagGuids = new HashSet<Guid>();
        private List<TransmitterData> m_Transmitters = new List<TransmitterData>();
        public bool CouldContainLocalizedKeys;
        public static readonly Quaternion PreviewCameraRotation = Quaternion.Euler(30f, 215f, 0f);

        public string name { get { return m_Name; } }

        public List<TransmitterData> transmitters { get { return m_Transmitters; } }
        public byte[] previewDataRaw { get { return m_PreviewData; } }

        public IReadOnlyList<int> partIds { get { return m_PartIds; } }

        /// <summary>
        /// Texture decoded by LoadPreviewToTexture2D; null until then. It is a Unity object, so the
        /// finalizer destroys it on the main thread.
        /// </summary>
        public Texture2D preview { get; private set; }

        public bool isScripted
        {
            get
            {
                return m_IsScripted;
            }
        }

        public ulong workshopID
        {
            get
            {
                return m_WorkshopID;
            }
        }

        public ulong creatorID
        {
            get
            {
                return m_CreatorID;
            }
        }

        public string creatorProfileName
        {
            get
            {
                return m_creatorProfileName;
            }
        }

        private string m_subcriptionDir
        {
            get
            {
                return IOUtil.WorkshopDownloadDirectory;
            }
        }
        
        public RobotMetadata() { }

        /// <summary>
        /// Metadata describing the given robot data under the given name:
        /// the part ids (one per part), whether a part is scripted, the transmitters.
        /// </summary>
        public RobotMetadata(RobotData inData, string inName)
        {
            // The name is kept even when inData is null, which leaves the part ids null and the
            // transmitter list empty.
            m_Name = inName;
            if (inData == null)
                return;

            // Null parts are skipped, so the array can be shorter than inData.parts: parts [A,
            // null, B] give two ids.
            var ids = new List<int>(inData.parts.Count);
            // Without an InventoryManager or parts database the part-type check is skipped, and
            // only the microcontroller test below can set the scripted flag.
            var partsDatabase = BeauUtil.Singleton<InventoryManager>.I?.partsDatabase;
            foreach (var part in inData.parts)
            {
                if (part == null)
                    continue;
                ids.Add(part.hashId);
                var partData = partsDatabase?.FindAsset(part.hashId);
                if (partData != null)
                    m_IsScripted |= partData.partType == PartType.Scripted;
            }
            m_PartIds = ids.ToArray();
            // a robot with a microcontroller (the robot's script hubs, which Robot.GetDataInternal lists) is scripted
            m_IsScripted |= inData.microcontrollerIndices.Count > 0;

            // Transmitters are copied into this object's own list, so later adds or removes on
            // inData's list don't show here.
            if (inData.transmitters != null)
                m_Transmitters.AddRange(inData.transmitters);
            CouldContainLocalizedKeys = inData.CouldContainLocalizedKeys;
        }

        private static System.Threading.SynchronizationContext s_MainThreadContext;

        /// <summary>
        /// Runs on the main thread before the first scene loads, so Current here is Unity's
        /// main-thread synchronization context.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void CaptureMainThreadContext()
        {
            s_MainThreadContext = System.Threading.SynchronizationContext.Current;
        }

        /// <summary>
        /// Finalizers run on the garbage collector's thread, where Unity objects can't be
        /// destroyed, so the texture is captured and its destruction is posted back to the
        /// main-thread context.
        /// </summary>
        ~RobotMetadata()
        {
            Texture2D tex = preview;
            // ReferenceEquals avoids Unity's overloaded null check off the main thread; inside the
            // posted callback the overloaded check skips a texture already destroyed elsewhere.
            if (!ReferenceEquals(tex, null) && s_MainThreadContext != null)
                s_MainThreadContext.Post(_ => { if (tex != null) UnityEngine.Object.Destroy(tex); }, null);
        }

        /// <summary>
        /// Version stamped on saves. Serialize checks ObjectVersion against the version at which
        /// each field was added, so a version-15 save writes every gated field and an older save
        /// reads only the fields it had.
        /// </summary>
        public ushort Version
        {
            get
            {
                return 15;
            }
        }

        public void Serialize(Serializer ioSerializer)
        {
            ioSerializer.ObjectArray("transmitters", ref m_Transmitters);
            // Preview bytes were part of the metadata only before version 5: versions 0 and 1
            // stored them as an array, versions 2 to 4 as a binary blob. Newer saves, including
            // every write at version 15, skip the field and leave m_PreviewData to the file and
            // setter paths.
            if (ioSerializer.ObjectVersion < 5)
            {
                if (ioSerializer.ObjectVersion >= 2)
                {
                    ioSerializer.Binary("preview", ref m_PreviewData);
                }
                else
                {
                    ioSerializer.Array("preview", ref m_PreviewData);
                }
            }

            if (ioSerializer.ObjectVersion >= 3)
                ioSerializer.Array("parts", ref m_PartIds);
            if (ioSerializer.ObjectVersion >= 4)
                ioSerializer.Serialize("name", ref m_Name);
            if (ioSerializer.ObjectVersion >= 6)
            {
                ioSerializer.Serialize("creatorID", ref m_CreatorID);
                ioSerializer.Serialize("workshopID", ref m_WorkshopID);
            }

            if (ioSerializer.ObjectVersion >= 7)
            {
                ioSerializer.Serialize("description", ref description);
            }
            if (ioSerializer.ObjectVersion >= 8)
            {
                ioSerializer.Serialize("subscription", ref m_IsSubscription);
            }

            // legacy tags
            if (ioSerializer.ObjectVersion >= 9 && ioSerializer.ObjectVersion <= 13 && ioSerializer.IsReading)
            {
                // The old tags string from versions 9 to 13 is read into a local and dropped, so
                // those tags are not carried into m_TagGuids.
                string info = null;
                ioSerializer.Serialize("tags", ref info);
            }

            // new scripted flag
            if (ioSerializer.ObjectVersion >= 10)
            {
                ioSerializer.Serialize("isScripted", ref m_IsScripted);
            }
            else if (ioSerializer.IsReading && m_PartIds != null)
            {
                // migrate scripted flag
                foreach (var partId in m_PartIds)
                {
                    // Saves before version 10 lack the flag, so it is rebuilt from the part ids,
                    // which exist from version 3 on; with no parts database the flag stays false.
                    var partData = BeauUtil.Singleton<InventoryManager>.I?.partsDatabase?.FindAsset(partId);
                    if (partData != null)
                    {
                        m_IsScripted |= partData.partType == PartType.Scripted;
                    }
                }
            }

            if (ioSerializer.ObjectVersion >= 11)
            {
                ioSerializer.Serialize("creatorProfileName", ref m_creatorProfileName);
            }

            // legacy tags
            if (ioSerializer.ObjectVersion >= 12 && ioSerializer.ObjectVersion <= 13 && ioSerializer.IsReading)
            {
                // Versions 12 and 13 also held integer tag ids; these are read and dropped like
                // the string tags above.
                List<int> info = null;
                ioSerializer.Array("tagIDs", ref info);
            }

            if (ioSerializer.ObjectVersion >= 13)
            {
                // On write the string list is rebuilt from the Guid set every time, so it mirrors
                // the set exactly; two Guids give two strings.
                if (ioSerializer.IsWriting)
                {
                    m_TagIDs.Clear();
                    foreach(var guid in m_TagGuids)
                    {
                        m_TagIDs.Add(guid.ToString());
                    }
                    ioSerializer.Array("tagGuids", ref m_TagIDs);
                }
                else
                {
                    // On read, parsed Guids are added to the existing set without clearing it, and
                    // duplicate strings collapse into one entry.
                    ioSerializer.Array("tagGuids", ref m_TagIDs);
                    foreach(var str in m_TagIDs)
                    {
                        m_TagGuids.Add(Guid.Parse(str));
                    }
                }
            }

            // Saves before version 15 leave CouldContainLocalizedKeys at its current value, which
            // is false for a freshly made object.
            if (ioSerializer.ObjectVersion >= 15)
            {
                ioSerializer.Serialize("containsLocalizedKeys", ref CouldContainLocalizedKeys);
            }
        }

        /// <summary>
        /// Lookup order is the robot's own folder, then the prebuilt robots folder, then the
        /// default preview in StreamingAssets. For the name Tank the first file is
        /// SteamRobotsDirectory/Tank/Tank.png, or WorkshopDownloadDirectory/42/Tank/Tank.png for a
        /// subscription with workshop id 42; the second is PrebuiltRobotsDirectory/Tank.png.
        /// </summary>
        public void LoadPreviewFromFile()
        {

            string steam_path = IOUtil.SteamRobotsDirectory + "/" + m_Name;
            string legacy_path = IOUtil.PrebuiltRobotsDirectory;

            if (m_IsSubscription)
            {
                steam_path = m_subcriptionDir + "/" + m_WorkshopID.ToString() + "/" + m_Name;
            }

            // A name that is not a single path segment skips both robot folders and falls through
            // to the default preview.
            bool isPlainName = IsPlainFileName(m_Name);

            if (isPlainName && System.IO.File.Exists(steam_path + "/" + m_Name + ".png"))
            {
                m_PreviewData = System.IO.File.ReadAllBytes(steam_path + "/" + m_Name + ".png");
                if (m_PreviewData == null)
                {
                    UnityEngine.Debug.LogError("[RobotMetadata] Could not load file: " + steam_path + "/" + m_Name + ".png");
                    return;
                }
            }
            else
            {
                if (isPlainName && System.IO.File.Exists(legacy_path + "/" + m_Name + ".png"))
                    m_PreviewData = System.IO.File.ReadAllBytes(legacy_path + "/" + m_Name + ".png");
                else
                    m_PreviewData = System.IO.File.ReadAllBytes(Application.streamingAssetsPath.Replace("\\", "/") + "/Robots/" + "Default_robot_preview" + ".png");
            }
        }

        /// <summary>
        /// A plain name is one path segment: not . or .., with no forward or back slash, and
        /// unchanged by Path.GetFileName. Null or empty also counts as plain.
        /// </summary>
        private static bool IsPlainFileName(string inName)
        {
            if (string.IsNullOrEmpty(inName))
                return true;
            return inName != "." && inName != ".."
                && inName.IndexOf('/') < 0 && inName.IndexOf('\\') < 0
                && inName == System.IO.Path.GetFileName(inName);
        }

        byte[] GetBytesFromJarFile(string inUrl)
        {
            byte[] result;
            UnityWebRequest www = UnityWebRequest.Get(inUrl);
            www.SendWebRequest();
            while (!www.isDone)
            {
            }
            if (www.result == UnityWebRequest.Result.Success)
            {
                result = www.downloadHandler.data;
            }
            else
            {
                result = null;
                UnityEngine.Debug.LogError("[RobotMetadata] Error occured while requsting: " + inUrl);
            }
            www.Dispose();
            return result;
        }

        /// <summary>
        /// Writes nothing when the target directory is missing or the raw bytes are gone, which is
        /// the case after LoadPreviewToTexture2D has run.
        /// </summary>
        public void WritePreviewToFile(string inPath)
        {
            if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(inPath)) && m_PreviewData != null)
                System.IO.File.WriteAllBytes(inPath, m_PreviewData);
        }

        /// <summary>
        /// Decodes the raw PNG bytes into preview and reuses an existing texture; LoadImage resizes
        /// the texture to the image, so PreviewSize is only the starting size.
        /// </summary>
        public void LoadPreviewToTexture2D()
        {
            if (m_PreviewData == null)
            {
                UnityEngine.Debug.Log("[RobotMetadata] Preview data is null. Cannot decode data.");
                return;
            }
            if (preview == null)
                preview = new Texture2D(PreviewSize, PreviewSize, UnityEngine.TextureFormat.RGBA32, false);

            preview.LoadImage(m_PreviewData);
            // Apply with makeNoLongerReadable set uploads to the GPU and frees the CPU copy.
            // Clearing the bytes means a second call only logs and returns until new data is set.
            preview.Apply(false, true);
            m_PreviewData = null;
        }
        
        public void SetWorkshopID(ulong inWorkshopID, ulong inCreatorID)
        {
            m_CreatorID = inCreatorID;
            m_WorkshopID = inWorkshopID;
            // The profile folder name is filled only when the creator is the current user;
            // otherwise the stored name is left unchanged.
            if (inCreatorID == SteamManager.GetUserID())
                m_creatorProfileName = SteamManager.GetUserFolderName();
        }

        public void SetDescription(string inDescription)
        {
            description = inDescription;
        }

        /// <summary>
        /// Replaces all tags; null clears them, and duplicates in the list collapse into one entry.
        /// </summary>
        public void SetTags(List<Guid> inIDs)
        {
            m_TagGuids.Clear();
            if (inIDs != null)
            {
                foreach (var id in inIDs)
                {
                    m_TagGuids.Add(id);
                }
            }
        }

        /// <summary>
        /// Returns false when the tag is already present.
        /// </summary>
        public bool AddUniqueTag(Guid inID)
        {
            return m_TagGuids.Add(inID);
        }

        public bool RemoveTag(Guid inID)
        {
            return m_TagGuids.Remove(inID);
        }

        public void GetTags(List<Guid> outTags)
        {
            // Clears outTags first; the copied tags come in HashSet order, which is not
            // guaranteed.
            outTags.Clear();
            outTags.AddRange(m_TagGuids);
        }

        public void SetAsSubcription(bool inValue = true)
        {
            m_IsSubscription = inValue;
        }

        /// <summary>
        /// Replaces the raw preview without touching a texture already decoded;
        /// LoadPreviewToTexture2D must run again to refresh it.
        /// </summary>
        public void SetPreviewData(byte[] inData)
        {
            m_PreviewData = inData;
        }
    }
}
