using System.Collections.Generic;

namespace RenraRa.AllaBex.Common.Preferences
{
    /// <summary>
    /// Language defaults to "en" and Brand to Brand.Default. Privacy and Notification stay null
    /// unless set, so readers must check for null.
    /// </summary>
    public class UserPreferences
    {
        /// <summary>
        /// ISO 639-1 language code for UI preferences
        /// </summary>
        public string Language { get; set; } = "en";

        /// <summary>
        /// Brand visibility preferences
        /// </summary>
        public Brand Brand { get; set; } = Brand.Default;

        /// <summary>
        /// Third-party personalized data sharing consent
        /// </summary>
        public Privacy Privacy { get; set; }

        /// <summary>
        /// List of notification options
        /// </summary>
        public List<NotificationsOptions> Notification { get; set; }
    }

    /// <summary>
    /// Every consent defaults to false, so a missing value means no consent.
    /// </summary>
    public class Privacy
    {
        /// <summary>
        /// Personalized email consent
        /// </summary>
        public bool EmailList { get; set; } = false;
        /// <summary>
        /// Personalized ads and general data sharing consent
        /// </summary>
        public bool ThirdPartyList { get; set; } = false;
        /// <summary>
        /// Marketing targeting consent
        /// </summary>
        public bool Profiling { get; set; } = false;
    }

    /// <summary>
    /// Allow defaults to true, so a device allows notifications unless told otherwise. Tags stays
    /// null rather than empty.
    /// </summary>
    public class NotificationsOptions
    {
        /// <summary>
        /// Tracking identifier
        /// </summary>
        public string RegistrationId { get; set; }
        /// <summary>
        /// Platform for which a device is intended (e.g. apns, gcm)
        /// </summary>
        public string Platform { get; set; }
        /// <summary>
        /// Device token
        /// </summary>
        public string Handle { get; set; }
        /// <summary>
        /// True if and only if the device allows notifications
        /// </summary>
        public bool Allow { get; set; } = true;
        /// <summary>
        /// List of notification tags (e.g. releases, orders)
        /// </summary>
        public List<string> Tags { get; set; } = null;
    }
}
