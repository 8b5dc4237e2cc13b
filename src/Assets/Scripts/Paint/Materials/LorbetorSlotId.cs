/*
 * Names the ten color slots, 0 to 9: BASE first, then the custom slots CNST01 to CNST09.
 */
namespace Lorbetor.Materials
{
    /// <summary>
    /// The color slots of a Lorbetor material: the base color, then the nine custom colors.
    /// </summary>
    public enum LorbetorSlotId
    {
        BASE = 0,
        CNST01 = 1,
        CNST02 = 2,
        CNST03 = 3,
        CNST04 = 4,
        CNST05 = 5,
        CNST06 = 6,
        CNST07 = 7,
        CNST08 = 8,
        CNST09 = 9,
    }
}
