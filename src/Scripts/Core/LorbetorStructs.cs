/*
 * Plain data structs shared by the game: preview alignment, scoring and music settings, inventory
 * tags, joint icons, port fields and Steam Workshop item details; the [Serializable] ones are
 * stored and edited by Unity.
 */
using System;
using System.Collections.Generic;
using Algebraic;
using Beaudio;
using UnityEngine;

namespace Lorbetor
{
	public struct AlignmentData
	{
		public Matrix4x4 localToPreview;
		public Quaternion localToPreviewRotation;
	}

	[Serializable]
	public struct BitThresholds
	{
		/// <summary>
		/// Range only limits the inspector slider to 0..10000; values set from code are not
		/// clamped.
		/// </summary>
		[Range(0, 10000)] public int First;
		[Range(0, 10000)] public int Mid;
		[Range(0, 10000)] public int Last;
	}

	[Serializable]
	public struct CampaignScoreData
	{
		public int MainObjectiveScoreValue;
		public int SubObjectiveScoreValue;
		public int MaxPenaltyDeduction;
		public GameModes.GameModeMetadata[] GameModeMetadata;
	}

	[Serializable]
	public struct ChallengeMusicEvents
	{
		public AudioEventID intro;
		public AudioEventID build;
		public AudioEventID live;
		public AudioEventID outro;
		public AudioEventID alternateLive;
		public int variantCount;
	}

	public struct InventoryTagData
	{
		public string title;
		public Sum<PartFilterFlags, ConstructFilterFlags> flags;
		public Color primaryColor;
		public Color secondaryColor;
	}

	[Serializable]
	public struct JointIconMap
	{
		public JointType jointType;
		public Sprite icon;
		public Sprite secondaryIcon;
	}

	public struct PortFieldData
	{
		public uint portIndex;
		/// <summary>
		/// controllableName is optional, so a port may have no name property.
		/// </summary>
		public QuickOption<Property<string>> controllableName;
		public bool isBroken;
	}

	internal struct SteamWorkshopItem
	{
		public string ContentFolderPath;
		public string Description;
		public string PreviewImagePath;
		public List<Guid> Tags;
		public string Title;
	}
}
