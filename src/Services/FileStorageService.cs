/*
 * Stores uploaded files in an S3 bucket and records each as a FileModel row, with the public URL
 * linking the two. Saving uploads first, then inserts the row; deleting recovers the object key
 * from that stored URL, so the URL and key formats must stay in step.
 */
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.Interfaces;
using Microsoft.EntityFrameworkCore;
using Amazon.S3;
using Amazon.S3.Model;

namespace zenneDex.Services;

public class FileStorageService : IFileStorageService
{
    private readonly IAmazonS3 _s3Client;
    private readonly DataContext _context;
    private readonly IConfiguration _config;
    private readonly string _bucketName;

    public FileStorageService(IAmazonS3 s3Client, DataContext context, IConfiguration config)
    {
        _s3Client = s3Client;
        _context = context;
        _config = config;
        _bucketName = _config["S3Config:BucketName"];
    }

    public async Task<FileModel> SaveFileAsync(IFormFile file, string subDirectory)
    {
        var fileExtension = Path.GetExtension(file.FileName);
        // A fresh GUID name plus the original extension avoids collisions: subDirectory "faqs/"
        // and "a.png" give key "faqs/<guid>.png", with trailing slashes trimmed so the separator
        // is never doubled.
        var uniqueFileName = $"{Guid.NewGuid()}{fileExtension}";
        // We'll use subDirectory as the S3 key prefix (folder)
        var s3Key = subDirectory.TrimEnd('/') + "/" + uniqueFileName;

        using (var stream = file.OpenReadStream())
        {
            // PublicRead lets the URL built below be fetched without signing.
            var uploadRequest = new PutObjectRequest
            {
                BucketName = _bucketName,
                Key = s3Key,
                InputStream = stream,
                ContentType = file.ContentType,
                CannedACL = S3CannedACL.PublicRead
            };

            await _s3Client.PutObjectAsync(uploadRequest);
        }

        // The bucket name becomes the first host label of the configured service URL, so the URL
        // path holds only the key.
        var baseUrl = _config["S3Config:ServiceUrl"].Replace("https://", $"https://{_bucketName}.");
        var fileUrl = $"{baseUrl}/{s3Key}";

        var fileModel = new FileModel
        {
            Name = file.FileName,
            Url = fileUrl,
            Type = file.ContentType,
            Size = file.Length
        };

        _context.FileModels.Add(fileModel);
        await _context.SaveChangesAsync();

        return fileModel;
    }

    public async Task DeleteFileAsync(long fileId)
    {
        FileModel fileModel = await _context.FileModels.FindAsync(fileId);
        if (fileModel == null) return;

        var uri = new Uri(fileModel.Url);
        // With the bucket in the host, the path minus its leading slash is exactly the key used on
        // upload.
        var s3Key = uri.AbsolutePath.TrimStart('/');

        await _s3Client.DeleteObjectAsync(_bucketName, s3Key);

        _context.FileModels.Remove(fileModel);
        await _context.SaveChangesAsync();
    }

    public async Task<List<FileModel>> SaveAllAsync(List<IFormFile> files, string subDirectory)
    {
        var savedFiles = new List<FileModel>();
        // Files upload one at a time; if one throws, earlier ones stay saved and the exception
        // propagates.
        foreach (var file in files)
        {
            var savedFile = await SaveFileAsync(file, subDirectory);
            savedFiles.Add(savedFile);
        }
        return savedFiles;
    }

    public async Task<FileModel> GetFileByIdAsync(long fileId)
    {
        return await _context.FileModels.FindAsync(fileId);
    }

    public async Task<List<FileModel>> GetFilesByIdsAsync(IEnumerable<long> fileIds)
    {
        // IDs with no row are simply absent from the result.
        return await _context.FileModels
            .Where(fm => fileIds.Contains(fm.Id))
            .ToListAsync();
    }
}
