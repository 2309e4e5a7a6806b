/*
 * Drives DbHelper against the UserProfile table: one test writes a row and reads it back as
 * scalar, DataTable, DataSet and reader, the other checks that commit keeps rows and that rollback
 * or disposing with an open transaction drops them. Parallel runs are turned off for the assembly
 * because these tests and UserProfileBusinessTests share the one table, each using its own
 * UserIds.
 */
using System;
using System.Data;
using Selsaza.eBarn.DataAccessLayer.ADO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selsaza.eBarn.Tests
{
    public class DbHelperTests
    {
        /// <summary>
        /// Inserts a row with fixed LastName 'Lee', Gender 'F', Dob 1990-05-01 and no ImageUrl;
        /// returns ExecuteQuery's result, which the tests expect to be the number of rows written,
        /// 1. Shared with UserProfileBusinessTests.
        /// </summary>
        internal static int Insert(DbHelper db, int userId, string firstName)
        {
            return db.ExecuteQuery(
                "INSERT INTO UserProfile (UserId, FirstName, LastName, Gender, Dob, ImageUrl) VALUES (@UserId, @FirstName, 'Lee', 'F', @Dob, NULL)",
                DbHelper.CreateParameter("@UserId", ParameterDirection.Input, SqlDbType.Int, userId),
                DbHelper.CreateParameter("@FirstName", ParameterDirection.Input, SqlDbType.VarChar, 100, firstName),
                DbHelper.CreateParameter("@Dob", ParameterDirection.Input, SqlDbType.Date, new DateTime(1990, 5, 1)));
        }

        /// <summary>
        /// Returns the boxed COUNT(*), so callers compare it with an int: 1 when the row exists, 0
        /// when not.
        /// </summary>
        private static object Count(DbHelper db, int userId)
        {
            return db.ExecuteQueryReturnScalar("SELECT COUNT(*) FROM UserProfile WHERE UserId = @UserId",
                DbHelper.CreateParameter("@UserId", ParameterDirection.Input, SqlDbType.Int, userId));
        }

        [Fact]
        public void RunsCommandsAndReadsResultsAsScalarTableSetAndReader()
        {
            using (var db = new DbHelper())
            {
                Assert.Equal(1, Insert(db, 101, "Ann"));
                Assert.Equal("Ann", db.ExecuteQueryReturnScalar("SELECT FirstName FROM UserProfile WHERE UserId = 101"));

                DataTable table = db.ExecuteQueryReturnDt("UserProfile", "SELECT UserId, FirstName, Dob FROM UserProfile WHERE UserId = 101");
                // The Date column must come back typed as DateTime and UserId as int, not as
                // strings.
                Assert.Equal(new[] { typeof(int), typeof(string), typeof(DateTime) },
                             new[] { table.Columns[0].DataType, table.Columns[1].DataType, table.Columns[2].DataType });
                Assert.Equal(new object[] { 101, "Ann", new DateTime(1990, 5, 1) }, table.Rows[0].ItemArray);

                // Two SELECTs in one batch yield two tables; the first uses a literal id, the
                // second the @UserId parameter.
                DataSet set = db.ExecuteQueryReturnDs("Profiles",
                    "SELECT FirstName FROM UserProfile WHERE UserId = 101; SELECT LastName FROM UserProfile WHERE UserId = @UserId",
                    DbHelper.CreateParameter("@UserId", ParameterDirection.Input, SqlDbType.Int, 101));
                Assert.Equal(2, set.Tables.Count);
                Assert.Equal("Lee", set.Tables[1].Rows[0]["LastName"]);

                // The reader is disposed before the next command runs on the same DbHelper.
                using (var reader = db.ExecuteQueryReturnDr("SELECT Gender FROM UserProfile WHERE UserId = 101"))
                {
                    Assert.True(reader.Read());
                    Assert.Equal("F", reader.GetString(0));
                }
                Assert.Equal(1, Count(db, 101));
            }
        }

        [Fact]
        public void CommitKeepsRowsAndRollbackOrDisposeDropsThem()
        {
            using (var db = new DbHelper())
            {
                // Row 111 is committed and row 112 rolled back, so afterwards only 111 counts.
                db.BeginTransaction(IsolationLevel.ReadCommitted);
                Insert(db, 111, "Kept");
                db.CommitTransaction();
                db.BeginTransaction(IsolationLevel.ReadCommitted);
                Insert(db, 112, "Rolled back");
                db.RollbackTransaction();
                Assert.Equal(1, Count(db, 111));
                Assert.Equal(0, Count(db, 112));

                db.BeginTransaction(IsolationLevel.ReadCommitted);
                Insert(db, 114, "Read in transaction");
                // A read inside the open transaction already sees row 114 before it is committed.
                using (var reader = db.ExecuteQueryReturnDr("SELECT FirstName FROM UserProfile WHERE UserId = 114"))
                {
                    Assert.True(reader.Read());
                }
                db.CommitTransaction();
                Assert.Equal(1, Count(db, 114));
            }
            // This DbHelper is disposed with its transaction still open; the next DbHelper must
            // not find row 113.
            using (var db = new DbHelper())
            {
                db.BeginTransaction(IsolationLevel.ReadCommitted);
                Insert(db, 113, "Not committed");
            }
            using (var db = new DbHelper())
            {
                Assert.Equal(0, Count(db, 113));
            }
        }
    }
}
