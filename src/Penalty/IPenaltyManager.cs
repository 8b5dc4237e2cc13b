/*
 * Declares the penalty manager contract. A penalty is invoked by id or by global kind, with a
 * magnitude, and the manager can list its penalties by severity and report whether one is active.
 * It also exposes a normalized meter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using BeauUtil;

namespace Lorbetor.Penalty {

    #region Interface

    public interface IPenaltyManager {

        /// <summary>
        /// Invokes a penalty.
        /// </summary>
        void InvokePenalty(Guid inPenaltyId, float inMagnitude);
        /// <summary>
        /// Overload for the two global penalties, keyed by the GlobalPenalty enum instead of a
        /// Guid.
        /// </summary>
        void InvokePenalty(GlobalPenalty inPenalty, float inMagnitude);

        /// <summary>
        /// Returns an enumerable of all penalties in the manager,
        /// in order of severity.
        /// </summary>
        IEnumerable<PenaltyData> GetAllPenalties();

        /// <summary>
        /// Returns if a penalty is currently active.
        /// </summary>
        bool PenaltyIsActive(Guid inPenaltyId);

        /// <summary>
        /// Returns the penalty meter value, from [0, 1].
        /// </summary>
        float penaltyMeterNormalValue { get; }
    }

    #endregion // Interface

    public enum GlobalPenalty {
        UpsetHuman,
        PropertyDamage
    }

    [System.Serializable]
    public struct PenaltyDisplayData {
        public LocalizedString description;
        /// <summary>
        /// When set, this penalty is shown without the penalty sound.
        /// </summary>
        public bool dontMakePenaltySound;
    }
}
