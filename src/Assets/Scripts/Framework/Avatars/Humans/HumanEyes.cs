/*
 * An eye feature that selects its sprite-sheet cell from an EyeSprite's row and column.
 */
using BeauRoutine;
using UnityEngine;
using Lorbetor.Humans;
using Lorbetor.Humans.HumanTypes;

namespace Lorbetor.Humans {
    public class HumanEyes : HumanFacialFeature {
        public HumanEyes(float inNumberOfRows, float inNumberOfColumns, MeshRenderer inRenderer, AnimationData inAnimationData) : base(inNumberOfRows, inNumberOfColumns, inRenderer,inAnimationData)
        {
        }

        public void SetSprite(EyeSprite inIndex) {
            SetSprite(inIndex.row, inIndex.column);
        }
    }
}
