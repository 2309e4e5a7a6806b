namespace Selsaza.eBarn.Common
{
    public static class Constants
    {
        /// <summary>
        /// SQL Server's user-defined error numbers start here; a number above it is a procedure's
        /// own message.
        /// </summary>
        public const int SqlErrorRange = 50000;
    }
}
