/*
 * Returns a new User for every pdClient value. The argument is not read.
 */
namespace prileVex.User
{
    class UserFactory
    {
        public static User CreateInstance(string pdClient)
        {
            return new User();
        }
    }
}
