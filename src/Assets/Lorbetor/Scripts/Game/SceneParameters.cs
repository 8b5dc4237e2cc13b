namespace Lorbetor {
	/// <summary>
	/// What a scene is loaded with: handed to the loaded scene through SceneLoader.Message.Activated.
	/// </summary>
	public interface ISceneParameter { }

	/// <summary>
	/// A scene opened with no parameter (directly, as from the editor).
	/// </summary>
	public struct DefaultFromEditorParameter : ISceneParameter { }

	/// <summary>
	/// The splash scene, loaded when the app restarts.
	/// </summary>
	public struct SplashScreenParameter : ISceneParameter { }
}
