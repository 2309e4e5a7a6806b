/*
 * Updates a user profile through the UserProfile_Update stored procedure and reports the outcome
 * as a Result<int> with a message instead of throwing. The method builds typed parameters from the
 * profile, runs the procedure on a short-lived DbHelper, and marks success. SQL errors are turned
 * into a failure message; other exceptions propagate.
 */
using Selsaza.eBarn.BusinessObject;
using Selsaza.eBarn.Common;
using Selsaza.eBarn.DataAccessLayer.ADO;
using System;
using System.Data;
using System.Data.SqlClient;

namespace Selsaza.eBarn.DataAccessLayer
{
    public class UserProfileDataAccess : DataAccess<UserProfile, int>
    {
        public override Result<int> Update(UserProfile data)
        {
            // Starts as a failure, so the null-input return and the SqlException path both report
            // failure without setting Success again.
            var result = new Result<int> { Success = false };
            if (data == null)
            {
                result.FailureMessage = String.Format(System.Globalization.CultureInfo.CurrentCulture, FailureMessages.PARAMETER_IS_NULL, "data");
                return result;
            }
            try
            {
                // The sizes cap what is sent, so longer names or image URLs are cut, and Gender is
                // one character; @UserId and @Dob use the size-0 overload.
                SqlParameter[] dbParams =
                {
                    DbHelper.CreateParameter("@UserId", ParameterDirection.Input, SqlDbType.Int, data.UserId),
                    DbHelper.CreateParameter("@FirstName", ParameterDirection.Input, SqlDbType.VarChar, 100,
                                             data.FirstName),
                    DbHelper.CreateParameter("@LastName", ParameterDirection.Input, SqlDbType.VarChar, 100,
                                             data.LastName),
                    DbHelper.CreateParameter("@Gender", ParameterDirection.Input, SqlDbType.Char, 1, data.Gender),
                    DbHelper.CreateParameter("@Dob", ParameterDirection.Input, SqlDbType.Date, data.DateOfBirth),
                    DbHelper.CreateParameter("@ImageUrl", ParameterDirection.Input, SqlDbType.VarChar, 150,
                                             data.ImageUrl)
                };
                using (var db = new DbHelper())
                {
                    // The scalar result is discarded; the using block closes the connection even
                    // when the procedure throws.
                    db.ExecuteSpReturnScalar("UserProfile_Update", dbParams);
                }
                result.Success = true;
                result.SuccessMessage = String.Format(System.Globalization.CultureInfo.CurrentCulture, SuccessMessages.USER_PROFILE_UPDATE_SUCCESS);
            }
            catch (SqlException ex)
            {
                // Server error numbers above Constants.SqlErrorRange pass their own message back
                // to the caller, while lower numbers are replaced by the generic failure message.
                if (ex.Number > Constants.SqlErrorRange)
                {
                    result.FailureMessage = ex.Message;
                }
                else
                {
                    result.FailureMessage = String.Format(System.Globalization.CultureInfo.CurrentCulture, FailureMessages.COMMON_ERROR_MESSAGE);
                }
            }
            return result;
        }
    }
}
