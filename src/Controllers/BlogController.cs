/*
 * Provides admin-only HTTP endpoints for creating, reading, updating, deleting and publishing blog
 * posts, plus attaching an image to a post. Each action hands its work to BlogService and maps the
 * returned entity to a BlogPostResponse. A null result, or false from the service, becomes a 404.
 * The image upload first stores the file in the "blogImages" area through the file storage service
 * and then links it to the post. If the post turns out not to exist, the stored file is deleted
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using zenneDex.Entities;
using zenneDex.Interfaces;
using zenneDex.Services;
using zenneDex.Requests;
using zenneDex.Responses;
using Microsoft.AspNetCore.Authorization;

namespace zenneDex.Controllers
{
    /// <summary>
    /// The class-level Authorize applies to every action, so callers need the ADMIN or SUB_ADMIN
    /// role; the :int route constraints keep non-integer ids from matching any action.
    /// </summary>
    [ApiController]
    [Route("api/v1/cms/blogs")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN")]
    public class BlogController : ControllerBase
    {
        /// <summary>
        /// Both dependencies are supplied once by the constructor and shared by all actions of a
        /// request.
        /// </summary>
        private readonly BlogService _blogService;
        private readonly IFileStorageService _fileStorageService;

        public BlogController(BlogService blogService, IFileStorageService fileStorageService)
        {
            _blogService = blogService;
            _fileStorageService = fileStorageService;
        }

        // GET: api/v1/cms/blogs
        [HttpGet]
        public async Task<ActionResult<List<BlogPostResponse>>> GetBlogPosts()
        {
            var blogs = await _blogService.GetAllBlogPostsAsync();
            // Map entities to response DTOs
            var response = blogs.Select(BlogPostResponse.FromEntity).ToList();
            return Ok(response);
        }

        // GET: api/v1/cms/blogs/{blogId}
        [HttpGet("{blogId:int}")]
        public async Task<ActionResult<BlogPostResponse>> GetBlogPost(
            int blogId
        )
        {
            // A null return means no post has this id, and the action answers 404 with that id in
            // the message.
            var blog = await _blogService.GetBlogPostByIdAsync(blogId);
            if (blog == null)
            {
                return NotFound($"Blog post with ID {blogId} not found.");
            }
            return Ok(BlogPostResponse.FromEntity(blog));
        }

        // POST: api/v1/cms/blogs
        [HttpPost]
        public async Task<ActionResult<BlogPostResponse>> CreateBlogPost(
            [FromBody] CreateBlogPostRequest request
        )
        {
            var newBlog = await _blogService.CreateBlogPostAsync(request);
            var response = BlogPostResponse.FromEntity(newBlog);
            // Returns 201 with a Location header built from GetBlogPost's route, so a new post
            // with Id 5 points to api/v1/cms/blogs/5.
            return CreatedAtAction(nameof(GetBlogPost), new { blogId = newBlog.Id }, response);
        }

        // PUT: api/v1/cms/blogs/{blogId}
        [HttpPut("{blogId:int}")]
        public async Task<ActionResult<BlogPostResponse>> UpdateBlogPost(
            int blogId,
            [FromBody] UpdateBlogPostRequest request
        )
        {
            // The service signals a missing post with null, which is handled the same way as in
            // GetBlogPost.
            var updatedBlog = await _blogService.UpdateBlogPostAsync(blogId, request);
            if (updatedBlog == null)
            {
                return NotFound($"Blog post with ID {blogId} not found.");
            }
            var response = BlogPostResponse.FromEntity(updatedBlog);
            return Ok(response);
        }

        // DELETE: api/v1/cms/blogs/{blogId}
        [HttpDelete("{blogId:int}")]
        public async Task<IActionResult> DeleteBlogPost(
            int blogId
        )
        {
            // Deletion reports its outcome as a bool: false gives 404, true gives 204 with an
            // empty body.
            var deleted = await _blogService.DeleteBlogPostAsync(blogId);
            if (!deleted)
            {
                return NotFound($"Blog post with ID {blogId} not found.");
            }
            return NoContent();
        }

        // PATCH: api/v1/cms/blogs/{blogId}/status
        [HttpPatch("{blogId:int}/status")]
        public async Task<ActionResult<BlogPostResponse>> ToggleBlogPostStatus(
            int blogId,
            [FromBody] ToggleBlogPostStatusRequest request
        )
        {
            // The target state is read from request.Published and passed to the service; the
            // action itself never inverts a stored value.
            var toggledBlog = await _blogService.ToggleBlogPostStatusAsync(blogId, request.Published);
            if (toggledBlog == null)
            {
                return NotFound($"Blog post with ID {blogId} not found.");
            }
            var response = BlogPostResponse.FromEntity(toggledBlog);
            return Ok(response);
        }


        // POST: api/v1/cms/blogs/{blogId}/upload-image
        [HttpPost("{blogId:int}/upload-image")]
        public async Task<ActionResult<BlogImageUploadResponse>> UploadBlogImage(
            int blogId,
            IFormFile image
        )
        {
            // A missing or zero-length file is rejected with 400 before storage is touched, so
            // nothing is written for such requests.
            if (image == null || image.Length == 0)
            {
                return BadRequest("An image file is required.");
            }

            // Order matters here: the file is saved before the post lookup, so a missing post
            // leaves a stored file behind unless it is removed below.
            try
            {
                // Save the new image using the general file storage service
                var fileModel = await _fileStorageService.SaveFileAsync(image, "blogImages");

                // Now, update the blog post entity with this image ID
                var updatedBlog = await _blogService.UpdateBlogImageAsync(blogId, fileModel);

                if (updatedBlog == null)
                {
                    // The file is removed by the Id of the model that was just saved, so only this
                    // request's upload is deleted.
                    await _fileStorageService.DeleteFileAsync(fileModel.Id); // Clean up the orphaned file
                    return NotFound($"Blog post with ID {blogId} not found. Image upload failed.");
                }

                // The response describes the stored file, not the updated post.
                var response = new BlogImageUploadResponse(fileModel);
                return Ok(response);
            }
            catch (Exception ex)
            {
                // Any exception from saving, linking or cleanup ends up here and is returned as a
                // 500 that includes the exception message.
                return StatusCode(500, $"Something went wrong during blog image upload: {ex.Message}");
            }
        }
    }
}
