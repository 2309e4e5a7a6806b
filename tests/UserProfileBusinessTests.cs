/*
 * Runs UserProfileBusiness.Update against the database for four cases: a successful update read
 * back through DbHelper, a null profile, a UserId with no row, and a database error below
 * Constants.SqlErrorRange. It also checks that SelectBy and SelectAll throw
 * NotImplementedException.
 */
using System;
using System.Data;
using Selsaza.eBarn.BusinessAccessLayer;
using Selsaza.eBarn.BusinessObject;
using Selsaza.eBarn.Common;
using Selsaza.eBarn.DataAccessLayer;
using Selsaza.eBarn.DataAccessLayer.ADO;
using Xunit;

namespace Selsaza.eBarn.Tests
{
    public class UserProfileBusinessTests
    {
        private readonly UserProfileBusiness _business = new UserProfileBusiness();

        /// <summary>
        /// Every field differs from what DbHelperTests.Insert writes (LastName Lee, Gender F, Dob
        /// 1990-05-01, ImageUrl NULL), so the comparison below proves each column was written.
        /// </summary>
        private static UserProfile Profile(int userId, string firstName)
        {
            return new UserProfile
            {
                UserId = userId,
                FirstName = firstName,
                LastName = "Moss",
                Gender = "M",
                DateOfBirth = new DateTime(1985, 12, 31),
                ImageUrl = "/images/ben.png"
            };
        }

        [Fact]
        public void UpdateStoresEveryNewValue()
        {
            using (var db = new DbHelper())
            {
                // The row must exist first, since Update of a missing UserId fails, as the last
                // test shows.
                DbHelperTests.Insert(db, 201, "Ann");
                Result<int> result = _business.Update(Profile(201, "Ben"));
                Assert.True(result.Success);
                Assert.Equal(SuccessMessages.USER_PROFILE_UPDATE_SUCCESS, result.SuccessMessage);
                DataTable row = db.ExecuteQueryReturnDt("UserProfile", "SELECT FirstName, LastName, Gender, Dob, ImageUrl FROM UserProfile WHERE UserId = @UserId",
                    DbHelper.CreateParameter("@UserId", ParameterDirection.Input, SqlDbType.Int, 201));
                Assert.Equal(new object[] { "Ben", "Moss", "M", new DateTime(1985, 12, 31), "/images/ben.png" }, row.Rows[0].ItemArray);
            }
        }

        [Fact]
        public void OperationsNotOverriddenThrow()
        {
            Assert.Throws<NotImplementedException>(() => _business.SelectBy(1));
            Assert.Throws<NotImplementedException>(() => new UserProfileDataAccess().SelectAll());
        }

        [Fact]
        public void UpdateReportsNullProfileMissingProfileAndDatabaseErrors()
        {
            Result<int> result = _business.Update(null);
            Assert.False(result.Success);
            // A null profile is refused before any database call, with the parameter named "data"
            // in the message.
            Assert.Equal(string.Format(FailureMessages.PARAMETER_IS_NULL, "data"), result.FailureMessage);

            // The procedure's own error, above Constants.SqlErrorRange; Mono's SqlException
            // repeats the server's text on a second line.
            result = _business.Update(Profile(299, "Nobody"));
            // No test inserts UserId 299, so the procedure's own "does not exist" error comes
            // back.
            Assert.False(result.Success);
            Assert.StartsWith("The user profile does not exist.", result.FailureMessage);

            // A null FirstName is sent with no value; SQL Server's error 201 is below the range.
            using (var db = new DbHelper())
            {
                // Row 202 exists, so the failure below comes from the null FirstName and not from
                // a missing profile.
                DbHelperTests.Insert(db, 202, "Ann");
            }
            result = _business.Update(Profile(202, null));
            Assert.False(result.Success);
            // Unlike the StartsWith above, the whole message is replaced by the common one, with
            // none of the server's text.
            Assert.Equal(FailureMessages.COMMON_ERROR_MESSAGE, result.FailureMessage);
        }
    }
}
