// Replacement of BeauRoutine's Splines namespace, which Lorbetor imports and uses nothing from.
namespace BeauRoutine.Splines
{
}
