/*
 * Manages blog posts whose title and content are lists of language-tagged values. Every read goes
 * through one query that also loads the image and both value lists, so returned posts have those
 * relations filled. Each change edits the tracked entity and saves once, and create and update
 * read the post again after saving so the result carries its loaded relations.
 */
using zenneDex.DTOs;
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.Requests;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace zenneDex.Services
{
    public class BlogService
    {
        private readonly DataContext _context;

        public BlogService(DataContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Copies only the language tag and value of each DTO into a new entity; an empty list
        /// gives an empty list.
        /// </summary>
        private List<DynamicValue> ConvertDynamicValueDtosToEntities(List<DynamicValueDto> dtos)
        {
            return [.. dtos.Select(dv => new DynamicValue
            {
                LanguageTag = dv.LanguageTag,
                Value = dv.Value
            })];
        }

        /// <summary>
        /// Base query for every read and for the update and delete lookups, so adding a relation
        /// here changes what all of them load.
        /// </summary>
        private IQueryable<Blog> GetBlogsWithImageAndDynamic()
        {
            return _context.Blogs
                .Include(b => b.Image)
                .Include(b => b.TitleDynamic)
                .Include(b => b.ContentDynamic);
        }

        public async Task<List<Blog>> GetAllBlogPostsAsync()
        {
            return await GetBlogsWithImageAndDynamic().ToListAsync();
        }

        /// <summary>
        /// Returns null when no post has the id, even though the declared type is not nullable.
        /// </summary>
        public async Task<Blog> GetBlogPostByIdAsync(int blogId)
        {
            return await GetBlogsWithImageAndDynamic()
                .FirstOrDefaultAsync(b => b.Id == blogId);
        }

        public async Task<Blog> CreateBlogPostAsync(CreateBlogPostRequest request)
        {
            var blog = new Blog
            {
                TitleDynamic = ConvertDynamicValueDtosToEntities(request.TitleDynamic),
                ContentDynamic = ConvertDynamicValueDtosToEntities(request.ContentDynamic),
                Published = request.Published
            };

            _context.Blogs.Add(blog);
            // The save fills in blog.Id, which the re-read below relies on; if that re-read
            // returns null, the in-memory instance is returned as it is.
            await _context.SaveChangesAsync();

            // Retornar con relaciones cargadas
            return await GetBlogPostByIdAsync(blog.Id) ?? blog;
        }

        public async Task<Blog?> UpdateBlogPostAsync(int blogId, UpdateBlogPostRequest request)
        {
            var blog = await GetBlogsWithImageAndDynamic()
                .FirstOrDefaultAsync(b => b.Id == blogId);

            if (blog == null)
                return null;

            // UpdatedAt is set and the save runs only when at least one field was changed.
            bool changed = false;

            if (request.Author != null)
            {
                blog.Author = request.Author;
                changed = true;
            }

            // A non-null list replaces all title values, and an empty list leaves none.
            // RemoveRange must run before Clear because it reads the current entries, and it marks
            // them deleted so the old rows are removed from the database.
            if (request.TitleDynamic != null)
            {
                // Remove existing values
                _context.DynamicValues.RemoveRange(blog.TitleDynamic);
                blog.TitleDynamic.Clear();
                
                // Add new entities
                if (request.TitleDynamic.Any())
                {
                    blog.TitleDynamic.AddRange(ConvertDynamicValueDtosToEntities(request.TitleDynamic));
                }
                changed = true;
            }

            if (request.ContentDynamic != null)
            {
                // Remove existing values
                _context.DynamicValues.RemoveRange(blog.ContentDynamic);
                blog.ContentDynamic.Clear();
                
                // Add new entities
                if (request.ContentDynamic.Any())
                {
                    blog.ContentDynamic.AddRange(ConvertDynamicValueDtosToEntities(request.ContentDynamic));
                }
                changed = true;
            }

            // The publish flag is always compared, so the request's value is applied whenever it
            // differs from the stored one.
            if (blog.Published != request.Published)
            {
                blog.Published = request.Published;
                changed = true;
            }

            // When nothing changed there is no save and no new timestamp, but the post is still
            // re-read and returned.
            if (changed)
            {
                blog.UpdatedAt = DateTime.UtcNow;
                _context.Blogs.Update(blog);
                await _context.SaveChangesAsync();
            }

            // Retornar con relaciones cargadas
            return await GetBlogPostByIdAsync(blogId);
        }

        public async Task<Blog?> UpdateBlogImageAsync(int blogId, FileModel fileModel)
        {
            var blog = await GetBlogPostByIdAsync(blogId);
            if (blog == null)
                return null;

            blog.SetImage(fileModel);
            blog.UpdatedAt = DateTime.UtcNow;
            
            _context.Blogs.Update(blog);
            await _context.SaveChangesAsync();
            
            return blog;
        }

        public async Task<Blog?> ToggleBlogPostStatusAsync(int blogId, bool newStatus)
        {
            var blog = await GetBlogPostByIdAsync(blogId);
            if (blog == null)
                return null;

            // Setting the same status again saves nothing and leaves UpdatedAt as it was.
            if (blog.Published != newStatus)
            {
                blog.Published = newStatus;
                blog.UpdatedAt = DateTime.UtcNow;
                _context.Blogs.Update(blog);
                await _context.SaveChangesAsync();
            }

            return blog;
        }

        public async Task<bool> DeleteBlogPostAsync(int blogId)
        {
            // Returns false for an unknown id; the image and value lists are loaded so the context
            // tracks them when the post is removed.
            var blog = await GetBlogsWithImageAndDynamic()
                .FirstOrDefaultAsync(b => b.Id == blogId);

            if (blog == null)
                return false;

            _context.Blogs.Remove(blog);
            await _context.SaveChangesAsync();
            return true;
        }
    }
}
