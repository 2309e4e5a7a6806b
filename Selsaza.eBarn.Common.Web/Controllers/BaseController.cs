namespace Selsaza.eBarn.Common.Web.Controllers
{
    using System;
    using System.Globalization;
    using System.Web.Mvc;

    using Selsaza.eBarn.Common.Web.Helpers;

    /// <summary>
    /// The base controller for all other MVC controllers.
    /// </summary>
    /// <remarks>
    /// For use in the ASP.NET MVC environment only.
    /// </remarks>
    public abstract class BaseController : Controller
    {
        /// <summary>
        /// Gets or sets the success message.
        /// </summary>
        public string SuccessMessage
        {
            get
            {
                // Reading TempData marks the entry for removal at the end of the request unless it
                // is kept.
                return this.TempData[CommonHelper.SuccessMessageKey] as string;
            }

            set
            {
                // Add would throw on an existing key, so an existing entry is overwritten instead.
                if (this.TempData.ContainsKey(CommonHelper.SuccessMessageKey))
                {
                    this.TempData[CommonHelper.SuccessMessageKey] = value;
                }
                else
                {
                    this.TempData.Add(CommonHelper.SuccessMessageKey, value);
                }

                // Setting a success notice drops any pending error so only one notice is carried
                // to the next request.
                this.TempData.Remove(CommonHelper.ErrorMessageKey);
            }
        }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return this.TempData[CommonHelper.ErrorMessageKey] as string;
            }

            set
            {
                if (this.TempData.ContainsKey(CommonHelper.ErrorMessageKey))
                {
                    this.TempData[CommonHelper.ErrorMessageKey] = value;
                }
                else
                {
                    this.TempData.Add(CommonHelper.ErrorMessageKey, value);
                }

                // Setting an error notice drops any pending success notice, mirroring
                // SuccessMessage.
                this.TempData.Remove(CommonHelper.SuccessMessageKey);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the message can be cleared or not.
        /// </summary>
        public bool CanClearMessage
        {
            get
            {
                var result = this.TempData[CommonHelper.CanClearMessageKey];
                // A missing flag counts as true, so notices are clearable by default; a stored
                // non-boolean string that is not "True" or "False" makes Convert.ToBoolean throw.
                return result == null || Convert.ToBoolean(result, CultureInfo.CurrentCulture);
            }

            set
            {
                if (this.TempData.ContainsKey(CommonHelper.CanClearMessageKey))
                {
                    this.TempData[CommonHelper.CanClearMessageKey] = value;
                }
                else
                {
                    this.TempData.Add(CommonHelper.CanClearMessageKey, value);
                }
            }
        }

        /// <summary>
        /// The clear message.
        /// </summary>
        public void ClearMessage()
        {
            // The clear flag is not checked here; callers decide whether to honour
            // CanClearMessage.
            this.TempData.Remove(CommonHelper.SuccessMessageKey);
            this.TempData.Remove(CommonHelper.ErrorMessageKey);
        }
    }
}
