/*
 * Builds the 3D preview model behind a construct icon. An empty, inactive root named after the
 * construct is parented first. When the construct data loads, preview parts are spawned under it,
 * motor arrows follow the metadata, bounds are measured, and components are cleaned before the
 * root is activated. Checked-out state is a plain flag.
 */
using BeauData;
using BeauPools;
using BeauUtil;
using UnityEngine;

namespace Lorbetor
{
	public class ConstructModelIcon : ModelIcon<ConstructMetadata>
	{
		private bool m_CheckedOut;

		public override void Init(ConstructMetadata inMeta, Transform inParent)
		{
			model = new GameObject(inMeta.displayName);
			// Kept inactive until the parts are spawned and cleaned, so a partly built model is
			// never shown.
			model.SetActive(false);
			model.transform.SetParent(inParent, false);

			inMeta.GetCachedData((inData) =>
			{
				using (var parts = PooledList<Part>.Create())
				{
					RobotUtil.SpawnPreviewParts(inData, model.transform, Vector3.zero, Quaternion.identity, 1, parts);
					for (int i = 0; i < parts.Count; i++)
					{
						if (parts[i].controllable is MotorBase motor)
						{
							motor.SetArrowVisible(inMeta.showMotorDirections);
						}
					}

					bounds = RobotUtil.CalculateBounds(parts, model.transform);
				}
				
				CleanComponents(model);
				model.SetActive(true);
			});
		}

		#region IModelIcon

		public override bool checkedOut { get { return m_CheckedOut; } }

		public override void OnCheckOut()
		{
			m_CheckedOut = true;
		}

		public override void OnReturn()
		{
			m_CheckedOut = false;
		}

		public override void SetProperties(IIconProperties inMeta) { }

		#endregion
	}
}
