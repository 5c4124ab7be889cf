/*
 * User settings: a language that defaults to "en", a Brand flags value that starts at
 * Brand.Default, privacy choices, a measuring unit, and a list of notification registrations.
 */
using System.Collections.Generic;

namespace RenraRa.AllaBex.Common.Preferences
{
    public class UserPreferences
    {
        public string Language { get; set; } = "en";
        public Brand Brand { get; set; } = Brand.Default;
        public Privacy Privacy { get; set; }
        public string MeasuringUnit { get; set; }
        public List<NotificationsOptions> Notification { get; set; }
    }

    public class Privacy
    {
        public bool EmailList { get; set; }
        public bool ThirdPartyList { get; set; }
        public bool Profiling { get; set; }
    }

    public class NotificationsOptions
    {
        /// <summary>
        /// Allow starts true, so it stays true unless it is set otherwise.
        /// </summary>
        public bool Allow { get; set; } = true;
        public string RegistrationId { get; set; }
        public string Platform { get; set; }
        public string Handle { get; set; }
        public List<string> Tags { get; set; }
    }
}
