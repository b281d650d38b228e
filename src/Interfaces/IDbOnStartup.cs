/*
 * Startup hook with a single parameterless void method, SetCategory.
 */
namespace DbManager.Interfaces
{
    public interface IDbOnStartup : IDbInterface
    {
        void SetCategory();
    }
}
