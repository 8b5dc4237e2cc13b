/*
 * Abstract component exposing summed property data and typed lookups by key.
 */
using UnityEngine;

namespace Lorbetor
{
	public abstract class PropertiesSource : MonoBehaviour
	{
		public abstract ConfigurablePropertiesDataSum data { get; }
		public abstract Property<T> Get<T>(string inKey);
	}
}
