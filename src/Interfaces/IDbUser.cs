/*
 * Contract for users: list and count by filter, add or update, and delete one or a batch.
 */
using Common.Model;
using Common.Model.Filter;

namespace DbManager.Interfaces
{
    public interface IDbUser : IDbInterface
    {
        UserModel[] GetUsers(UsersFilter filter);
        int GetCount(UsersFilter filter);
        UserModel AddOrUpdateUser(UserModel userModel);
        bool DeleteUser(UserModel userModel);
        bool DeleteUsers(UserModel[] userModels);
    }
}
