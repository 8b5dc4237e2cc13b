/*
 * Inspector-authored asset describing one built-in paint theme: a material preset, a localized
 * display name and a string id, each exposed through a read-only property.
 */
using Lorbetor.Materials;
using System;
using UnityEngine;


namespace Lorbetor
{
	[Serializable]
	[CreateAssetMenu(menuName = "Lorbetor Materials/Built In Paint Theme", fileName = "BuiltInColor", order = 0)]
	public class BuiltInPaintThemeData : ScriptableObject
	{
		[SerializeField] LorbetorMaterialPreset m_Preset;
		[SerializeField] I2.Loc.LocalizedString m_DisplayNameLoc = null;
		/// <summary>
		/// A plain string; this class does no check on its format or uniqueness.
		/// </summary>
		[SerializeField] string m_BuiltInId;

		public LorbetorMaterialPreset Preset => m_Preset;
		public I2.Loc.LocalizedString DisplayNameLoc => m_DisplayNameLoc;
		public string BuiltInId => m_BuiltInId;
	}
}
