/*
 * Holds the text shown after a user profile update succeeds.
 */
namespace Selsaza.eBarn.Common
{
    public static class SuccessMessages
    {
        public const string USER_PROFILE_UPDATE_SUCCESS = "The user profile has been updated.";
    }
}
