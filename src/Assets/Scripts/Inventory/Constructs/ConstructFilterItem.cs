/*
 * Filter tag item for construct filter flags, adding no behaviour.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorbetor
{
    public class ConstructFilterItem : FilterItem<ConstructFilterFlags>
    {
    }
}
