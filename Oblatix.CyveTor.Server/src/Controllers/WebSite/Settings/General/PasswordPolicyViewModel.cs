/*
 * Carries the two password policy limits, the minimum length and the minimum number of character
 * groups, taken from a settings snapshot.
 */
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.General
{
    public class PasswordPolicyViewModel
    {
        public int MinPasswordLength { get; }
        public int MinPasswordCharacterGroups { get; }

        public PasswordPolicyViewModel(int minPasswordLength, int minPasswordCharacterGroups)
        {
            MinPasswordLength = minPasswordLength;
            MinPasswordCharacterGroups = minPasswordCharacterGroups;
        }

        /// <summary>
        /// Reads both limits from the same snapshot, so they match one settings state.
        /// </summary>
        public static PasswordPolicyViewModel CreateFromSettings(IGlobalAppSettingsSnapshot settingsSnapshot)
        {
            return new PasswordPolicyViewModel(settingsSnapshot.GetPasswordPolicyMinLength(), settingsSnapshot.GetPasswordPolicyMinCharacterGroups());
        }
    }
}
