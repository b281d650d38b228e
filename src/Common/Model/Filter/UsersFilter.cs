/*
 * User search by username, name, surname and an optional user level.
 */
using Common.Enum;

namespace Common.Model.Filter
{
    public class UsersFilter : GenericFilter
    {
        public UserLevel? UserLevel { get; set; }

        public string Username { get; set; }

        public string Name { get; set; }

        public string Surname { get; set; }
    }
}
