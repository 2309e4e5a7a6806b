using System.Web;
using System.Web.Mvc;
namespace Selsaza.eBarn.Common.Web.Helpers
{
    using Selsaza.eBarn.Common.Web.Controllers;

    /// <summary>
    /// Provides helper methods and constants across common classes.
    /// </summary>
    /// <remarks>
    /// For use in the ASP.NET MVC environment only.
    /// </remarks>
    public static class CommonHelper
    {
        #region Constants

        /// <summary>
        /// Gets a key to success messages.
        /// </summary>
        public const string SuccessMessageKey = "_successMessage";

        /// <summary>
        /// Gets a key to error messages.
        /// </summary>
        public const string ErrorMessageKey = "_errorMessage";

        /// <summary>
        /// Gets a key to the message could be cleared or not.
        /// </summary>
        public const string CanClearMessageKey = "_canClearMessage";

        #endregion
    }
}
