/*
 * Lists voice genders: three masculine, three feminine, plus Ungendered and NoAudio.
 */
using UnityEngine;

namespace Lorbetor.Humans.HumanTypes {
    public enum HumanGender {
        Ungendered,
        Masculine1,
        Feminine1,
        Masculine2,
        Feminine2,
        Masculine3,
        Feminine3,
        NoAudio
    }
}
