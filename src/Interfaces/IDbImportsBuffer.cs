/*
 * Declares access to the import buffer: reading, counting, updating and deleting rows, and reading
 * and counting a distinct document view. It also declares deletion by filter. Every query takes an
 * ImportModelFilter.
 */
using Common.Model.Filter;
using Common.Model.Imports;

namespace DbManager.Interfaces
{
    public interface IDbImportsBuffer : IDbInterface
    {
        bool DeleteImportedBuffer(long[] idsToDel);
        ImportModel[] GetImportedBuffer(ImportModelFilter filter);
        int GetImportedBufferCount(ImportModelFilter filter);
        bool UpdateImportedBuffer(ImportModel[] importModels);
        ImportDocumentModel[] GetImportedBufferDistinct(ImportModelFilter filter);
        int GetImportedBufferDistinctCount(ImportModelFilter filter);
        bool DeleteImportedBufferFromFilter(ImportModelFilter filter);
    }
}
