/*
 * Filter toggle item specialized for part filter flags; it adds no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lorbetor
{
    public class PartFilterItem : FilterItem<PartFilterFlags>
    {
    }
}
