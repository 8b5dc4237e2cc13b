/*
 * Adapts the generic list to objectives: each item is activated on creation, bound on update with
 * the configured color applied to its type-colored graphics, and unbound through Clear.
 */
using BeauUtil;
using Lorbetor.Scripting;
using UnityEngine;

namespace Lorbetor {
    public class ObjectiveListUI : ListUI<ObjectiveItem, RSObjective> {
        [SerializeField] private Color m_DescriptionColor = Color.white;

        protected override void InitItem(ObjectiveItem inItem) {
            inItem.gameObject.SetActive(true);
        }

        protected override void UpdateItem(ObjectiveItem inItem, RSObjective inData) {
            inItem.Init(inData, m_DescriptionColor);
        }

        protected override void ClearItem(ObjectiveItem inItem)
        {
            inItem.Clear();
        }
    }
}
