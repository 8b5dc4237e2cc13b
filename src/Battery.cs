/*
 * Holds a charge bounded by a capacity that scales with the volume of the part's resizer. Recharge
 * fills the charge to capacity. Discharge subtracts a draw, clamped so the charge always stays
 * between zero and capacity.
 */
using UnityEngine;

namespace Lorbetor
{
    public class Battery : Part
    {
        [SerializeField, Tooltip("In amp-hours")]
        private float m_CellCapacity = 20;

        private float m_Charge;
        public float capacity
        {
            get
            {
                ResizerBase resizer = this.resizer;
                if (resizer == null)
                    return m_CellCapacity;
                
                Vector3Int size = resizer.size;
                // A part resized to 2x1x3 with the default 20 amp-hour cell gives 6 x 20 = 120.
                return size.x * size.y * size.z * m_CellCapacity;
            }
        }

        public float charge { get { return m_Charge; } }

        public float Recharge()
        {
            m_Charge = capacity;
            return charge;
        }

        public float Discharge(float inDraw)
        {
            // A draw larger than the current charge leaves zero. A negative draw adds charge, but
            // never past capacity.
            m_Charge = Mathf.Clamp(m_Charge - inDraw, 0, capacity);
            return m_Charge;
        }
    }
}
