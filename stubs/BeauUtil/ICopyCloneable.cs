// Replacement of BeauUtil's ICopyCloneable<T>, written from how Lorbetor calls it.
namespace BeauUtil
{
	/// <summary>An object that can make a copy of itself and take another's state.</summary>
	public interface ICopyCloneable<T>
	{
		T Clone();
		void CopyFrom(T inClone);
	}
}
