/*
 * Lists when a script actor starts by itself, with labeled, ordered choices for the editor and
 * hidden aliases.
 */
using BeauUtil;

namespace Lorbetor.Scripting
{
    /// <summary>
    /// Determines when a ScriptActor will auto-play.
    /// </summary>
    [LabeledEnum]
    public enum AutoPlayMode
    {
        // Do not automatically play.
        [Label("Don't Auto-Play"), Order(0)]
        None,

        // Automatically play when the object awakens.
        [Label("Play On Awake"), Order(1)]
        PlayOnAwake,

        // Automatically play when the object is enabled.
        [Label("Play On Enable"), Order(2)]
        PlayOnEnable,

        // Names used by the effect and sound components: on-execute comes before on-enable.
        [Hidden] OnEntityExecute = PlayOnAwake,
        /// <summary>
        /// C# aliases share their underlying value, so Start is PlayOnAwake, and ToString on such a
        /// value may return either name.
        /// </summary>
        [Hidden] Start = PlayOnAwake,
        [Hidden] OnEnable = PlayOnEnable,
        [Hidden] Enable = PlayOnEnable,
    }
}
