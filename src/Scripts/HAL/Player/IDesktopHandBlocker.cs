namespace Lorbetor
{
    /// <summary>
    /// Something that stops the desktop hand from interacting while it is registered with the hand.
    /// </summary>
    public interface IDesktopHandBlocker
    {
    }
}
