/*
 * Provides admin and sub-admin endpoints for product categories. Add, fetch by id, update, archive
 * toggle, full list and paged list are passed to ProductCategoryService and wrapped in status
 * codes: KeyNotFoundException becomes 404 where the service raises it, and any other exception
 * becomes 500 with its message. The image upload first stores the file, then hands the resulting
 * file record to the service, and deletes the file again when no category matches.
 */
using zenneDex.Constants;
using zenneDex.DTOs;
using zenneDex.Entities;
using zenneDex.Interfaces;
using zenneDex.Requests;
using zenneDex.Responses;
using zenneDex.Services;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace zenneDex.Controllers
{
    /// <summary>
    /// Both Authorize attributes apply, so a caller must be signed in and also hold ADMIN or
    /// SUB_ADMIN.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/v1/product-categories")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN")]
    public class ProductCategoryController : ControllerBase
    {
        private readonly ProductCategoryService _categoryService;
        private readonly IFileStorageService _fileStorageService;
        public ProductCategoryController(ProductCategoryService categoryService, IFileStorageService fileStorageService)
        {
            _categoryService = categoryService;
            _fileStorageService = fileStorageService;
        }


        [HttpPost("add")]
        [ProducesResponseType(StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<ProductCategory>> AddCategory([FromBody] ProductCategoryDto categoryDto)
        {
            try
            {
                var newCategory = await _categoryService.AddCategoryAsync(categoryDto);
                // The 201 reply points its Location header at GetCategoryById with the new Id.
                return CreatedAtAction(nameof(GetCategoryById), new { id = newCategory.Id }, newCategory);
            }
            catch (Exception e)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, $"Error creating category: {e.Message}");
            }
        }

        [HttpGet("get-category-by-id/{id}")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<ProductCategory>> GetCategoryById(long id)
        {
            try
            {
                // A null from the service means no such id and gives 404 with the id in the text;
                // a thrown exception gives 500.
                var category = await _categoryService.GetCategoryByIdAsync(id);
                if (category == null)
                {
                    return NotFound($"Category with ID {id} not found.");
                }
                return Ok(category);
            }
            catch (Exception e)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, $"Error fetching category: {e.Message}");
            }
        }

        [HttpPut("update-category/{id}")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<ProductCategory>> UpdateCategory(long id, [FromBody] UpdateProductCategoryRequest categoryDto)
        {
            try
            {
                // A missing category is expected as KeyNotFoundException rather than null, and its
                // message becomes the 404 body.
                var updatedCategory = await _categoryService.UpdateCategoryAsync(id, categoryDto);
                return Ok(updatedCategory);
            }
            catch (KeyNotFoundException knf)
            {
                return NotFound(knf.Message);
            }
            catch (Exception e)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, $"Error updating category: {e.Message}");
            }
        }

        [HttpPut("toggle-archive/{id}")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<ProductCategory>> UpdateArchiveCategory(long id)
        {
            try
            {
                // Only the id is sent; the service decides the new archive state and returns the
                // updated category.
                var updatedCategory = await _categoryService.UpdateArchiveStatusAsync(id);
                return Ok(updatedCategory);
            }
            catch (KeyNotFoundException knf)
            {
                return NotFound(knf.Message);
            }
            catch (Exception e)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, $"Error updating archive status: {e.Message}");
            }
        }

        [HttpGet("get-all-cateogies-list")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        public async Task<ActionResult<List<ProductCategory>>> GetAllCategoriesList([FromQuery] string? search, [FromQuery] bool? archive)
        {
            try
            {
                // search and archive reach the service as null when omitted, and the whole
                // matching list is returned in one reply.
                var categories = await _categoryService.GetAllCategoriesListAsync(search, archive);
                return Ok(categories);
            }
            catch (Exception e)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, $"Error fetching categories: {e.Message}");
            }
        }

        [HttpGet("get-all-cateogies-paginated")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        public async Task<ActionResult<PagedResult<ProductCategory>>> GetAllCategoriesPaged(
            [FromQuery] string? search,
            [FromQuery] bool? archive,
            [FromQuery] int page = 0,
            [FromQuery] int size = 5)
        {
            try
            {
                // page and size default to 0 and 5 when omitted and are passed on without any
                // range check here.
                var pagedResult = await _categoryService.GetAllCategoriesPagedAsync(search, archive, page, size);
                return Ok(pagedResult);
            }
            catch (Exception e)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, $"Error fetching paged categories: {e.Message}");
            }
        }



        /// <summary>
        /// The :long constraint stops non-numeric ids from matching this route, so they never reach
        /// the action.
        /// </summary>
        [HttpPost("upload-category-image/{categoryId:long}")]
        public async Task<ActionResult<ProductImageUploadResponse>> UploadCategoryImage(long categoryId, IFormFile image)
        {
            // A missing or zero-length file is refused before anything is written to storage.
            if (image == null || image.Length == 0)
                return BadRequest("An image file is required.");

            try
            {
                // 1. Pehle file save karein
                var fileModel = await _fileStorageService.SaveFileAsync(image, "categoryImages");

                // 2. Phir fileModel ke zariye category update karein
                var updatedCategory = await _categoryService.UpdateCategoryImageAsync(categoryId, fileModel);

                // A null here means the service found no category with categoryId. If the cleanup
                // delete throws, the catch answers 500 instead of 404.
                if (updatedCategory == null) // Agar category na mile toh
                {
                    // File ko bhi delete kar dein taake garbage na rahe
                    await _fileStorageService.DeleteFileAsync(fileModel.Id);
                    return NotFound($"Product Category with ID {categoryId} not found. Image upload failed.");
                }

                // 3. Success response bheinj dein
                var response = new ProductImageUploadResponse(fileModel);
                return Ok(response);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError,
                    $"Something went wrong during category image upload: {ex.Message}");
            }
        }


    }
}
