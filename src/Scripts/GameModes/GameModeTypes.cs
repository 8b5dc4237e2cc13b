/*
 * Game mode contracts and settings: each mode's data reports a score, a normalized score and
 * custom serialized data, and raises OnUpdate.
 */
using System;
using BeauData;
using TMPro;

namespace Lorbetor.GameModes
{
	/// <summary>
	/// Same fields as SpeedModeConfig, but a separate type.
	/// </summary>
	[Serializable]
	public struct CostModeConfig
	{
		public float sigma;
		public float lambda;
	}

	public interface ICustomGameModeData : ISerializedObject, ISerializedVersion
	{
		int Order();
		string DisplayText();
	}

	public interface IGameModeData
	{
		event Action OnUpdate;
		GameModeMetadata metadata { get; }
		void RenderValue(TMP_Text textRenderer);
		float GetNormalizedScore();
		int Score();
		ICustomGameModeData customData { get; }
	}

	[Serializable]
	public struct SpeedModeConfig
	{
		public float sigma;
		public float lambda;
	}
}
