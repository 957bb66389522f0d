using welnodor;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace DentalConfig
{
    public partial class ApplicationSettingsProviderBase
    {
        private bool? _PortalClientEnabled;

        /// <summary>
        /// This setting indicates to load a special feature module in ModuleAuthorizationManager
        /// This is also possible without this setting by explicit authorization key
        /// </summary>
        private bool _PortalClientAllowOfflineUserSpecialVersionModule = false;

        /// <summary>
        /// Configuration
        /// </summary>
        public string PortalClientDefaultWebPortalEnvironment = "Production";
        /// <summary>
        /// Configuration
        /// </summary>
        public bool PortalClientShowAccountSelectionOnStartup = true;
        /// <summary>
        /// Configuration
        /// </summary>
        public bool PortalClientAllowUserToModifyShowAccountSelectionOnStartupOption = true;

        /// <summary>
        /// This API is always based on OIDC Openid Connect, but there is multiple ways to handle credentials
        /// </summary>
        public string PortalClientEnforceUserId = "";

        /// <summary>
        /// This adds a domain hint to the openid connect login (if not "" and not null)
        /// </summary>
        public string PortalClientEnforceIdentityProvider = "welnodor";

        /// <summary>
        /// Configuration
        /// </summary>
        public string PortalClientLogLevel = "Warn";

        /// <summary>
        /// Configuration
        /// </summary>
        public string PortalClientDatabaseName = "webportalclient.db";

        /// <summary>
        /// Configuration
        /// </summary>
        public int PortalClientDefaultRequestTimeout = 30;

        /// <summary>
        /// Configuration
        /// </summary>
        public int PortalClientInitialOAuthRequestTimeout = 120;

        /// <summary>
        /// Configuration
        /// </summary>
        public int PortalClientMaxRetryAttempts = 3;

        /// <summary>
        /// Configuration
        /// </summary>
        public int PortalClientRefreshTokenWaitHandleTimeout = 150; //[sec]
        /// <summary>
        /// Configuration
        /// </summary>
        public int PortalClientAccessSynchronizerLegacyWaitHandleTimeout = 150; //[sec]

        /// <summary>
        /// Configuration
        /// </summary>
        public int PortalClientCommandQueueDisposalTimeout = 30;

        /// <summary>
        /// Configuration
        /// </summary>
        public int PortalClientSessionTimerInitialDueTime = 60; //[sec]

        /// <summary>
        /// Configuration
        /// </summary>
        public int PortalClientSessionTimerDefaultDueTime = 600; //[sec]

        /// <summary>
        /// Configuration
        /// </summary>
        public int PortalClientSessionTimerDueTimeAfterAccountLoginStateChanged = 60; //[sec]

        /// <summary>
        /// Configuration
        /// </summary>
        public string PortalClientSupportEmailAddress = "";

        /// <summary>
        /// Configuration
        /// </summary>
        public bool PortalClientShowWelcomeBackNotificationOnStartup = true;

        /// <summary>
        /// Configuration
        /// </summary>
        public bool PortalClientSuggestLoginIfRefreshTokenIsInvalid = true;

        /// <summary>
        /// Configuration
        /// </summary>
        public int PortalClientSuggestLoginAfterNumberOfDays = 5;

        public bool PortalClientAlwaysLogoutOnStartup;
        public bool PortalClientAlwaysShowLoginOnStartup;
        public string PortalClientOverwriteDefaultStoragePath;
        public bool? PortalClientSessionTimerRefreshesPassiveAccounts;
        public bool PortalClientShowNotificationOnNonCriticalErrors;
        public bool PortalClientSkipWebview2RuntimeVerification;
        public bool PortalClientWebview2DevToolsEnabled;
        public bool PortalClientWebview2ContextMenuEnabled;
        public bool PortalClientUserLogoutClosesSoftware;

        public bool PortalClientEnabled
        {
            get
            {
                // Only when the mandate is unset and the offline module is allowed does an
                // explicit value win first.
                if (BuildInfo.PortalClientMandatory == null && PortalClientAllowOfflineUserSpecialVersionModule == true && _PortalClientEnabled != null)
                {
                    return _PortalClientEnabled.Value;
                }
                // A mandatory client, or a release build when the mandate is unset, always reads
                // as enabled.
                if (BuildInfo.PortalClientMandatory ?? (BuildInfo.BuildNumberDay != 0))
                {
                    return true;
                }
                if (_PortalClientEnabled != null)
                {
                    return _PortalClientEnabled.Value;
                }
                // When nothing is set, prototype builds read as disabled and release builds as
                // enabled.
                if (BuildInfo.BuildNumberDay == 0)
                {
                    return false;
                }
                return true;
            }
            set
            {
                // With the offline module allowed and no mandate, any value is stored.
                if (BuildInfo.PortalClientMandatory == null && PortalClientAllowOfflineUserSpecialVersionModule == true)
                {
                    _PortalClientEnabled = value;
                    return;
                }
                // When the client is mandatory, assigned values are ignored, and a stored false is
                // cleared to null. A stored true is kept.
                if (BuildInfo.PortalClientMandatory ?? (BuildInfo.BuildNumberDay != 0))
                {
                    if (_PortalClientEnabled == null || _PortalClientEnabled.Value == false)
                    {
                        _PortalClientEnabled = null;
                    }
                    return;
                }
                _PortalClientEnabled = value;
            }
        }

        /// <summary>
        /// This indicates to search a special "offline user switch" file name in the folder of the application (therefore it is in specialUserAllowOfflineSettings namespace but is allowed all over the software)
        /// </summary>
        public bool PortalClientAllowOfflineUserSpecialVersionModule
        {
            get
            {
                var pcm =BuildInfo.PortalClientMandatory;
                // An explicit mandate of true always turns the offline module off, whatever value
                // is stored.
                if (pcm != null && (bool)pcm == true) return false;
                return _PortalClientAllowOfflineUserSpecialVersionModule;
            }
            set
            {
                _PortalClientAllowOfflineUserSpecialVersionModule = value;
            }
        }
    }
}
