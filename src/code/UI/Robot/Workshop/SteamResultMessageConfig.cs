/*
 * An asset, created from the Lorbetor/Steam menu, that holds one I2 Localization LocalizedString
 * per Steam result reported for a workshop upload. Each field defaults to a term under steam/,
 * which the inspector can replace.
 */
using I2.Loc;
using UnityEngine;

namespace Lorbetor
{
    /// <summary>
    /// The messages shown for the Steam results of a workshop upload.
    /// </summary>
    [CreateAssetMenu(menuName = "Lorbetor/Steam/Steam Result Message Config", fileName = "SteamResultMessageConfig")]
    public class SteamResultMessageConfig : ScriptableObject
    {
        /// <summary>
        /// Each field is initialised from a term name through LocalizedString's conversion from
        /// string. The translations of each term live in the localization sources, not in this
        /// asset.
        /// </summary>
        [SerializeField] private LocalizedString m_FileNotFound = "steam/result_file_not_found";
        [SerializeField] private LocalizedString m_AccessDenied = "steam/result_access_denied";
        [SerializeField] private LocalizedString m_NoConnection = "steam/result_no_connection";
        [SerializeField] private LocalizedString m_ParentalControlRestricted = "steam/result_parental_control_restricted";
        [SerializeField] private LocalizedString m_Timeout = "steam/result_timeout";
        [SerializeField] private LocalizedString m_RegionLocked = "steam/result_region_locked";
        [SerializeField] private LocalizedString m_GSOwnerDenied = "steam/result_gs_owner_denied";
        [SerializeField] private LocalizedString m_IPBanned = "steam/result_ip_banned";
        [SerializeField] private LocalizedString m_ServiceUnavailable = "steam/result_service_unavailable";
        [SerializeField] private LocalizedString m_LimitExceeded = "steam/result_limit_exceeded";
        [SerializeField] private LocalizedString m_Pending = "steam/result_pending";
        [SerializeField] private LocalizedString m_Fail = "steam/result_fail";

        /// <summary>
        /// The getters convert to string through LocalizedString's implicit conversion, which I2
        /// resolves to the translation for the current language. Callers therefore get display
        /// text, not the term name.
        /// </summary>
        public string FileNotFound { get { return m_FileNotFound; } }
        public string AccessDenied { get { return m_AccessDenied; } }
        public string NoConnection { get { return m_NoConnection; } }
        public string ParentalControlRestricted { get { return m_ParentalControlRestricted; } }
        public string Timeout { get { return m_Timeout; } }
        public string RegionLocked { get { return m_RegionLocked; } }
        public string GSOwnerDenied { get { return m_GSOwnerDenied; } }
        public string IPBanned { get { return m_IPBanned; } }
        public string ServiceUnavailable { get { return m_ServiceUnavailable; } }
        public string LimitExceeded { get { return m_LimitExceeded; } }
        public string Pending { get { return m_Pending; } }
        public string Fail { get { return m_Fail; } }
    }
}
