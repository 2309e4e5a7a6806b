namespace Selsaza.eBarn.Common
{
    public static class FailureMessages
    {
        /// <summary>
        /// {0} is the name of the parameter that was null.
        /// </summary>
        public const string PARAMETER_IS_NULL = "The parameter '{0}' must not be null.";

        /// <summary>
        /// Shown for a database error that is not the procedure's own.
        /// </summary>
        public const string COMMON_ERROR_MESSAGE = "An error occurred while saving your changes. Please try again later.";
    }
}
