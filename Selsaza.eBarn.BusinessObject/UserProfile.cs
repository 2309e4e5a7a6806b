using System;

namespace Selsaza.eBarn.BusinessObject
{
    public class UserProfile
    {
        public int UserId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// One character, as the procedure's CHAR(1) parameter takes it.
        /// </summary>
        public string Gender { get; set; }

        public DateTime DateOfBirth { get; set; }

        public string ImageUrl { get; set; }
    }
}
