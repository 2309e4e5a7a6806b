/*
 * Checks BaseController's notices through a bare subclass with its own TempDataDictionary: setting
 * one notice replaces the other under the CommonHelper keys, CanClearMessage starts true and is
 * stored in TempData, and ClearMessage empties both notices.
 */
using System.Web.Mvc;
using Selsaza.eBarn.Common.Web.Controllers;
using Selsaza.eBarn.Common.Web.Helpers;
using Xunit;

namespace Selsaza.eBarn.Tests
{
    public class BaseControllerTests
    {
        private class TestController : BaseController
        {
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with an empty TempData.
        /// </summary>
        private readonly TestController _controller = new TestController { TempData = new TempDataDictionary() };

        [Fact]
        public void EachNoticeReplacesTheOtherUnderCommonHelperKeys()
        {
            _controller.ErrorMessage = "failed";
            _controller.SuccessMessage = "saved";
            _controller.SuccessMessage = "saved again";
            Assert.Equal("saved again", _controller.TempData[CommonHelper.SuccessMessageKey]);
            // The earlier "failed" notice is gone once a success notice is set, so the two never
            // coexist.
            Assert.False(_controller.TempData.ContainsKey(CommonHelper.ErrorMessageKey));

            _controller.ErrorMessage = "failed";
            _controller.ErrorMessage = "failed again";
            Assert.Equal("failed again", _controller.ErrorMessage);
            Assert.Equal("failed again", _controller.TempData[CommonHelper.ErrorMessageKey]);
            Assert.False(_controller.TempData.ContainsKey(CommonHelper.SuccessMessageKey));
        }

        [Fact]
        public void ClearMessageRemovesBothNoticesAndTheFlagDefaultsToTrue()
        {
            Assert.True(_controller.CanClearMessage);
            _controller.CanClearMessage = false;
            Assert.False(_controller.CanClearMessage);
            // The flag is stored as a boxed bool, which is why false is compared as an object
            // here.
            Assert.Equal(false, _controller.TempData[CommonHelper.CanClearMessageKey]);

            _controller.TempData[CommonHelper.SuccessMessageKey] = "saved";
            _controller.TempData[CommonHelper.ErrorMessageKey] = "failed";
            // Both keys are written straight into TempData first, so the nulls below show
            // ClearMessage removed them rather than the setters.
            _controller.ClearMessage();
            Assert.Null(_controller.SuccessMessage);
            Assert.Null(_controller.ErrorMessage);
        }
    }
}
