/*
 * Contract for saving uploaded form files under a subdirectory, then fetching or deleting them by
 * the numeric id carried on FileModel.
 */
using zenneDex.Entities;

namespace zenneDex.Interfaces
{
    public interface IFileStorageService
    {
        Task<FileModel> SaveFileAsync(IFormFile file, string subDirectory);
        Task<List<FileModel>> SaveAllAsync(List<IFormFile> files, string subDirectory);
        Task DeleteFileAsync(long fileId);
        Task<FileModel> GetFileByIdAsync(long fileId);
        Task<List<FileModel>> GetFilesByIdsAsync(IEnumerable<long> fileIds);
    }
}
