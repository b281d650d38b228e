/*
 * Checks a username/password pair and loads a user by name.
 */
using Common.Model;

namespace DbManager.Interfaces
{
    public interface IDbLogin : IDbInterface
    {
        bool CheckUser(string username, string password);
        UserModel GetUser(string user);
    }
}
