/*
 * Names the three inventory items: emergency button, clipboard and pen.
 */
namespace Lorbetor.Humans.HumanTypes {

    public enum InventoryKey {
        EmergencyButton,
        ClipBoard,
        Pen
    }
}
