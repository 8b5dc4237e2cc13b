/*
 * Delegate signatures for hot key checks, old-to-new resize notices, property edits, and badged
 * item validation.
 */
using UnityEngine;

namespace Lorbetor
{
	public delegate bool GetHotKeyStateDelegate(HotKeyCode inCode, IHotKeyContext inContext);

	public delegate void OnResizeDelegate(Vector3Int inOldSize, Vector3Int inNewSize);

	public delegate void PropertyEditedDelegate<T>(T inObject, IProperty inProperty, object inValue, PropertyMetadata inMeta);

	public delegate bool ValidateDelegate(IBadgedItem inItem);
}
