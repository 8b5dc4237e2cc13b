// Replacement of BeauUtil's Ref, Ref<T>, SharedRef<T>, RefCount and IRefCounted, written from how Lorbetor calls them.
using System;

namespace BeauUtil
{
	static public class Ref
	{
		static public void Swap<T>(ref T ioA, ref T ioB)
		{
			T temp = ioA;
			ioA = ioB;
			ioB = temp;
		}

		/// <summary>Disposes the object, if any, and clears the reference.</summary>
		static public void Dispose<T>(ref T ioObject) where T : class, IDisposable
		{
			if (ioObject != null)
			{
				ioObject.Dispose();
				ioObject = null;
			}
		}
	}

	/// <summary>A value in a box, so that several closures or routines can share and change it.</summary>
	public sealed class Ref<T>
	{
		public T Value;

		public Ref(T inValue)
		{
			Value = inValue;
		}

		static public implicit operator Ref<T>(T inValue)
		{
			return new Ref<T>(inValue);
		}

		static public implicit operator T(Ref<T> inRef)
		{
			return inRef.Value;
		}
	}

	/// <summary>A reference held in a field, read as the value it holds.</summary>
	public struct SharedRef<T> where T : class
	{
		public T Value;

		static public implicit operator T(SharedRef<T> inRef)
		{
			return inRef.Value;
		}

		static public bool operator ==(SharedRef<T> inRef, T inValue) { return ReferenceEquals(inRef.Value, inValue); }
		static public bool operator !=(SharedRef<T> inRef, T inValue) { return !ReferenceEquals(inRef.Value, inValue); }
		static public bool operator ==(T inValue, SharedRef<T> inRef) { return ReferenceEquals(inRef.Value, inValue); }
		static public bool operator !=(T inValue, SharedRef<T> inRef) { return !ReferenceEquals(inRef.Value, inValue); }

		public override bool Equals(object obj)
		{
			if (obj is SharedRef<T>)
				return ReferenceEquals(((SharedRef<T>)obj).Value, Value);
			return ReferenceEquals(obj, Value);
		}

		public override int GetHashCode()
		{
			return Value == null ? 0 : Value.GetHashCode();
		}
	}

	/// <summary>An object that counts the references held on it.</summary>
	public interface IRefCounted
	{
		int ReferenceCount { get; set; }
	}

	static public class RefCount
	{
		/// <summary>Adds references; returns the new count.</summary>
		static public int AcquireRef(IRefCounted inObject, int inCount = 1)
		{
			return inObject.ReferenceCount += inCount;
		}
	}
}
