// Replacement of RuleScript's ScriptUtils, written from how Lorbetor calls it.
using System;
using System.Collections.Generic;
using RuleScript.Data;
using RuleScript.Metadata;
using RuleScript.Runtime;

namespace RuleScript
{
	static public class ScriptUtils
	{
		#region Strings

		/// <summary>
		/// Returns if the string matches the pattern, where '*' in the pattern matches any run of characters.
		/// An empty pattern matches only an empty string.
		/// </summary>
		static public bool StringMatch(string inString, string inPattern)
		{
			if (string.IsNullOrEmpty(inPattern))
				return string.IsNullOrEmpty(inString);
			if (inString == null)
				inString = string.Empty;

			int s = 0, p = 0, starP = -1, starS = 0;
			while (s < inString.Length)
			{
				if (p < inPattern.Length && inPattern[p] == '*')
				{
					starP = p++;
					starS = s;
				}
				else if (p < inPattern.Length && inPattern[p] == inString[s])
				{
					++p;
					++s;
				}
				else if (starP >= 0)
				{
					p = starP + 1;
					s = ++starS;
				}
				else
				{
					return false;
				}
			}

			while (p < inPattern.Length && inPattern[p] == '*')
				++p;
			return p == inPattern.Length;
		}

		#endregion // Strings

		#region Objects

		/// <summary>
		/// Returns the object held in the reference as a T, first replacing it with a new T if it is not one.
		/// </summary>
		static public T CacheObject<T, U>(ref U ioObject) where T : class, U, new()
		{
			T obj = ioObject as T;
			if (obj == null)
			{
				obj = new T();
				ioObject = obj;
			}
			return obj;
		}

		/// <summary>
		/// Returns the types of the entity's RuleScript components.
		/// </summary>
		static public IEnumerable<Type> GetRSComponentTypes(IRSRuntimeEntity inEntity)
		{
			IReadOnlyList<IRSRuntimeComponent> components = inEntity.GetRSComponents();
			if (components == null)
				yield break;

			for (int i = 0; i < components.Count; i++)
			{
				if (components[i] != null)
					yield return components[i].GetType();
			}
		}

		#endregion // Objects

		#region Persistence

		/// <summary>
		/// Writes the entity's state (its custom data, and its components' persisted fields and custom data) into the given data,
		/// creating it if needed. Objects already in the data are reused.
		/// </summary>
		static public bool Persist(RSLibrary inLibrary, IRSRuntimeEntity inEntity, int inFlags, ref RSPersistEntityData ioData)
		{
			if (inEntity == null)
				return false;

			if (ioData == null)
				ioData = new RSPersistEntityData();
			if (ioData.Components == null)
				ioData.Components = new List<RSPersistComponentData>();

			ioData.EntityId = inEntity.Id;

			IRSCustomPersistDataProvider entityProvider = inEntity as IRSCustomPersistDataProvider;
			if (entityProvider != null)
				entityProvider.GetCustomPersistData(ref ioData.CustomData, inFlags);
			else
				ioData.CustomData = null;

			IReadOnlyList<IRSRuntimeComponent> components = inEntity.GetRSComponents();
			int count = components != null ? components.Count : 0;
			for (int i = 0; i < count; i++)
			{
				IRSRuntimeComponent component = components[i];
				if (component == null)
					continue;

				IRSPersistListener listener = component as IRSPersistListener;
				if (listener != null)
					listener.OnPrePersist();

				RSComponentInfo info = ComponentInfo(inLibrary, component.GetType());
				IRSCustomPersistDataProvider provider = component as IRSCustomPersistDataProvider;
				if (info.PersistFields.Length > 0 || provider != null)
				{
					RSPersistComponentData componentData = ioData.FindComponent(info.Id);
					if (componentData == null)
					{
						componentData = new RSPersistComponentData();
						componentData.ComponentId = info.Id;
						ioData.Components.Add(componentData);
					}
					if (componentData.Fields == null)
						componentData.Fields = new Dictionary<string, RSValue>();

					componentData.Fields.Clear();
					foreach (var field in info.PersistFields)
					{
						RSValue value;
						if (RSValue.TryFromObject(field.Field.GetValue(component), out value))
							componentData.Fields[field.Id] = value;
					}

					if (provider != null)
						provider.GetCustomPersistData(ref componentData.CustomData, inFlags);
				}

				if (listener != null)
					listener.OnPostPersist();
			}

			return true;
		}

		/// <summary>
		/// Applies persisted state to the entity and its components.
		/// </summary>
		static public bool Restore(IScriptContext inContext, RSPersistEntityData inData, IRSRuntimeEntity inEntity, int inFlags)
		{
			if (inData == null || inEntity == null)
				return false;

			RSLibrary library = inContext != null ? inContext.Library : null;

			IRSCustomPersistDataProvider entityProvider = inEntity as IRSCustomPersistDataProvider;
			if (entityProvider != null && inData.CustomData != null)
				entityProvider.RestoreCustomPersistData(inData.CustomData, inFlags, inContext);

			IReadOnlyList<IRSRuntimeComponent> components = inEntity.GetRSComponents();
			int count = components != null ? components.Count : 0;
			for (int i = 0; i < count; i++)
			{
				IRSRuntimeComponent component = components[i];
				if (component == null)
					continue;

				IRSPersistListener listener = component as IRSPersistListener;
				if (listener != null)
					listener.OnPreRestore(inContext);

				RSComponentInfo info = ComponentInfo(library, component.GetType());
				RSPersistComponentData componentData = inData.FindComponent(info.Id);
				if (componentData != null)
				{
					if (componentData.Fields != null)
					{
						foreach (var field in info.PersistFields)
						{
							RSValue value;
							if (componentData.Fields.TryGetValue(field.Id, out value))
								field.Field.SetValue(component, value.ToObject(field.Field.FieldType));
						}
					}

					IRSCustomPersistDataProvider provider = component as IRSCustomPersistDataProvider;
					if (provider != null && componentData.CustomData != null)
						provider.RestoreCustomPersistData(componentData.CustomData, inFlags, inContext);
				}

				if (listener != null)
					listener.OnPostRestore(inContext);
			}

			return true;
		}

		static private RSComponentInfo ComponentInfo(RSLibrary inLibrary, Type inType)
		{
			return inLibrary != null ? inLibrary.GetComponent(inType) : new RSComponentInfo(inType);
		}

		#endregion // Persistence
	}
}
