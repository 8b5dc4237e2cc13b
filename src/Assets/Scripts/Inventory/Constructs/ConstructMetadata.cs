/*
 * Describes one inventory construct and loads its robot data from a streaming-asset file on
 * demand. Cost, mass, filter and GetCachedData all go through LoadData, which reads the file once
 * and caches either the data or a failure flag, so a bad file is tried and warned about only once.
 * SetCachedData can supply the data instead. Neither cache field is saved with the asset.
 */
using System;
using System.Collections.Generic;
using BeauData;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// A construct: a saved robot shipped with the game, offered in the constructs inventory.
    /// Its robot data is read from its file the first time it is asked for.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/Metadata/Construct Metadata", fileName = "ConstructMetadata")]
    public class ConstructMetadata : InventoryMetadata
    {
        [Header("Construct")]
        [SerializeField] private StreamingAssetPath m_RobotFile = default(StreamingAssetPath);
        [SerializeField] private bool m_ShowMotorDirections = true;

        [NonSerialized] private RobotData m_CachedData;
        [NonSerialized] private bool m_LoadFailed;

        public override InventoryID inventoryId { get { return InventoryID.Constructs; } }

        /// <summary>
        /// The robot file.
        /// </summary>
        public StreamingAssetPath robotFile { get { return m_RobotFile; } }

        /// <summary>
        /// If the 3D icon shows which way its motors turn.
        /// </summary>
        public bool showMotorDirections { get { return m_ShowMotorDirections; } }

        /// <summary>
        /// Cost of the robot's parts, or 0 until its data is read.
        /// </summary>
        public float cost
        {
            get
            {
                RobotData data = LoadData();
                // Asking for the cost reads the file if needed; it is 0 when no data could be
                // read.
                return data != null ? RobotUtil.CalculateCost(data) : 0;
            }
        }

        /// <summary>
        /// Mass of the robot's parts, or 0 until its data is read.
        /// </summary>
        public float mass
        {
            get
            {
                RobotData data = LoadData();
                return data != null ? RobotUtil.CalculateMass(data) : 0;
            }
        }

        /// <summary>
        /// Flags the construct is found by in the inventory filter.
        /// </summary>
        public ConstructFilterFlags GetFilter()
        {
            RobotData data = LoadData();
            // Failed reads fall into Other, so an unreadable construct still appears under that
            // filter.
            return data != null && RobotUtil.IsControlled(data) ? ConstructFilterFlags.Controlled : ConstructFilterFlags.Other;
        }

        /// <summary>
        /// Calls back with the robot data, read from the file the first time. Nothing is called back if the file cannot be read.
        /// </summary>
        public void GetCachedData(Action<RobotData> onData)
        {
            RobotData data = LoadData();
            if (data != null && onData != null)
                onData(data);
        }

        /// <summary>
        /// Gives the construct its robot data, read elsewhere.
        /// </summary>
        public void SetCachedData(RobotData inData)
        {
            m_CachedData = inData;
            // Passing null marks the load as failed, so LoadData then returns null without
            // touching the file.
            m_LoadFailed = inData == null;
        }

        private RobotData LoadData()
        {
            // A cached result or a recorded failure returns at once, so the file is read at most
            // once per loaded asset.
            if (m_CachedData != null || m_LoadFailed)
                return m_CachedData;

            string path = m_RobotFile.fullPath;
            RobotData data = null;
            // An empty path, a read error, or a read that yields null all count as failure.
            if (string.IsNullOrEmpty(path) || !Serializer.ReadFile(ref data, path, Serializer.Format.AutoDetect, null) || data == null)
            {
                m_LoadFailed = true;
                Debug.LogWarning("[ConstructMetadata] Unable to read construct " + name + " from " + path);
                return null;
            }

            // Localization is applied once here, before caching, so every caller sees the
            // localized data.
            data.LocalizeIfRequired();
            m_CachedData = data;
            return m_CachedData;
        }
    }
}
