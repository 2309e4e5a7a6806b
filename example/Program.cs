/*
 * Builds a profile from the command line, passes it through the controller's Update, prints
 * whichever notice Update left in TempData, then reads the stored row back with DbHelper and
 * prints its columns.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;
using Selsaza.eBarn.BusinessAccessLayer;
using Selsaza.eBarn.BusinessObject;
using Selsaza.eBarn.Common.Web.Controllers;
using Selsaza.eBarn.Common.Web.Helpers;
using Selsaza.eBarn.DataAccessLayer.ADO;

namespace Selsaza.eBarn.Example
{
    /// <summary>
    /// A controller as the web program has it: it updates a profile and leaves the outcome for the
    /// next page.
    /// </summary>
    public class UserProfileController : BaseController
    {
        private readonly UserProfileBusiness _userProfileBusiness = new UserProfileBusiness();

        /// <summary>
        /// Copies one of the Result's two messages into the matching notice, chosen by Success, and
        /// redirects to Edit in both cases, so the outcome reaches the next page through TempData.
        /// </summary>
        public ActionResult Update(UserProfile profile)
        {
            Result<int> result = _userProfileBusiness.Update(profile);
            if (result.Success)
            {
                SuccessMessage = result.SuccessMessage;
            }
            else
            {
                ErrorMessage = result.FailureMessage;
            }
            return RedirectToAction("Edit");
        }
    }

    public static class Program
    {
        /// <summary>
        /// Arguments: UserId FirstName LastName Gender DateOfBirth(yyyy-MM-dd) ImageUrl.
        /// </summary>
        public static void Main(string[] args)
        {
            // Needs at least six arguments: a missing one throws IndexOutOfRangeException, and a
            // badly formed UserId or date throws FormatException (1990-05-01 parses, 01/05/1990
            // does not).
            var profile = new UserProfile
            {
                UserId = int.Parse(args[0], CultureInfo.InvariantCulture),
                FirstName = args[1],
                LastName = args[2],
                Gender = args[3],
                DateOfBirth = DateTime.ParseExact(args[4], "yyyy-MM-dd", CultureInfo.InvariantCulture),
                ImageUrl = args[5]
            };
            // No request exists here, so TempData is supplied by hand; the notice setters write
            // into it.
            var controller = new UserProfileController { TempData = new TempDataDictionary() };
            controller.Update(profile);
            // Setting one notice removes the other, so at most one key is set and ?? prints it;
            // with neither, an empty line.
            Console.WriteLine(controller.TempData[CommonHelper.SuccessMessageKey] ?? controller.TempData[CommonHelper.ErrorMessageKey]);

            using (var db = new DbHelper())
            {
                DataTable table = db.ExecuteQueryReturnDt("UserProfile", "SELECT * FROM UserProfile WHERE UserId = @UserId",
                    DbHelper.CreateParameter("@UserId", ParameterDirection.Input, SqlDbType.Int, profile.UserId));
                foreach (DataRow row in table.Rows)
                {
                    // One line per row of name=value pairs; DateTime values print as yyyy-MM-dd
                    // without a time, and DBNull prints as nothing.
                    Console.WriteLine(string.Join(", ", table.Columns.Cast<DataColumn>().Select(column =>
                        column.ColumnName + "=" + (row[column] is DateTime date ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : row[column]))));
                }
            }
        }
    }
}
