/*
 * Describes a weight material: a name, an identity guid, a pattern id and a mass multiplier, plus
 * a flag for built-in entries. The guid and flag have no setters, so only the two factory methods
 * fix them. Version is always 1.
 */
using System;
using UnityEngine;

namespace Lorbetor
{
    [Serializable]
    public class WeightMaterial
    {
        private System.Guid m_guid;
        private bool m_IsBuiltInMat = false;
        public string weightMaterialName;
        public System.Guid weightMaterialGuid
        {
            get { return m_guid; }
        }

        public bool IsBuiltIn
        {
            get { return m_IsBuiltInMat; }
        }

        public ushort Version
        {
            get { return 1; }
        }

        private string m_PatternId = "";
        public string PatternId
        {
            get
            {
                return m_PatternId;
            }
            set
            {
                m_PatternId = value;
            }
        }

        private float m_MassMultiplier = 1;
        public float MassMultiplier
        {
            get
            {
                return m_MassMultiplier;
            }
            set
            {
                m_MassMultiplier = value;
            }
        }

        //plain mats
        public static WeightMaterial CreateNewCustomizableMaterial(string inDisplayName, string defaultPatternId)
        {
            // A fresh random guid makes each customizable material distinct, and its mass
            // multiplier starts at 1.
            return new WeightMaterial()
            {
                weightMaterialName = inDisplayName,
                m_guid = System.Guid.NewGuid(),
                m_IsBuiltInMat = false,
                m_PatternId = defaultPatternId,
                m_MassMultiplier = 1
            };
        }

        //mats defined in code
        public static WeightMaterial CreateNewBuiltInMaterial(BuiltInWeightMaterialData inBuiltIn)
        {
            // Built-in materials reuse the guid from their data, so creating the same built-in
            // twice gives equal weightMaterialGuid values.
            return new WeightMaterial()
            {
                weightMaterialName = inBuiltIn.DisplayName,
                m_guid = inBuiltIn.Guid,
                m_IsBuiltInMat = true,
                m_PatternId = inBuiltIn.PatternID,
                m_MassMultiplier = inBuiltIn.MassMultiplier
            };
        }
    }
}
