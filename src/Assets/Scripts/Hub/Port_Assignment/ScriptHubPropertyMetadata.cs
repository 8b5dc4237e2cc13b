/*
 * Ties ScriptHubData properties to the PropertyScriptHub control and prevents editing several
 * selections at once.
 */
using System.Security;
using Algebraic;
using UnityEngine;

namespace Lorbetor
{
    [CreateAssetMenu(menuName = "Lorbetor/Metadata/Property/Port Assignment Property Metadata", fileName = "PortAssignmentPropertyMetadata")]
    public class ScriptHubPropertyMetadata : PropertyMetadata<ScriptHubData, PropertyScriptHub> {
        public override bool allowMultiEditing { get { return false; } }
    }
}
