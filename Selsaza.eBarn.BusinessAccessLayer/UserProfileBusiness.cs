/*
 * Overrides only Update, passing the profile straight to a data-access object and returning its
 * result; every other inherited operation still throws.
 */
using Selsaza.eBarn.BusinessObject;
using Selsaza.eBarn.DataAccessLayer;

namespace Selsaza.eBarn.BusinessAccessLayer
{
    public class UserProfileBusiness : Business<UserProfile, int>
    {
        public override Result<int> Update(UserProfile data)
        {
            return _userProfileDataAccess.Update(data);
        }

        private readonly UserProfileDataAccess _userProfileDataAccess = new UserProfileDataAccess();
    }
}
