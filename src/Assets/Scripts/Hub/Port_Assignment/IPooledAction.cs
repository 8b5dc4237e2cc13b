/*
 * Declares a generic callback that receives a single argument of type T.
 */
namespace Lorbetor
{
    /// <summary>
    /// An action with an argument, kept in a pool between uses.
    /// </summary>
    public interface IPooledAction<T>
    {
        void Invoke(T inArgument);
    }
}
