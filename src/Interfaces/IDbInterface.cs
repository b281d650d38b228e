
/*
 * Empty base interface that the other IDb interfaces here extend.
 */
namespace DbManager.Interfaces
{
    public interface IDbInterface
    {
    }
}
