/*
 * Exposes the admin endpoints for sellable products: listing, paging, reading, creating, updating
 * and deleting them, and attaching an uploaded image. Each action passes its route, query or body
 * values to ProductService. Product entities that come back are mapped through
 * SellableProductResponse.FromEntity before they are returned. Image upload runs in two steps: the
 * file is stored through IFileStorageService, then linked to the product, and the stored file is
 * deleted again if no product matches. The service reports "not found" by returning null or false,
 * and a KeyNotFoundException during create or update becomes a 400.
 */
using zenneDex.Entities;
using zenneDex.Enums;
using zenneDex.Interfaces;
using zenneDex.Requests;
using zenneDex.Responses;
using zenneDex.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace zenneDex.Controllers
{
    /// <summary>
    /// Every action in this controller needs the ADMIN or SUB_ADMIN role, and no action overrides
    /// it.
    /// </summary>
    [ApiController]
    [Route("api/v1/cms/sellable-products")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN")] 
    public class SellableProductController : ControllerBase
    {
        private readonly ProductService _productService;
        private readonly IFileStorageService _fileStorageService;

        public SellableProductController(ProductService productService, IFileStorageService fileStorageService)
        {
            _productService = productService;
            _fileStorageService = fileStorageService;
        }

        // --- GET ALL PRODUCTS WITH FILTERING ---
        [HttpGet("all-sellable-products-list")]
        public async Task<ActionResult<List<SellableProductResponse>>> GetAllProducts(
            [FromQuery] string? search,
            [FromQuery] long? categoryId,
            [FromQuery] SellableProductStatusEnum? status)
        {
            // Null filters are passed through unchanged, and ProductService decides how each one
            // narrows the result.
            var products = await _productService.GetAllProductsAsync(search, categoryId, status);
            
            var response = products.Select(SellableProductResponse.FromEntity).ToList();
            return Ok(response);
        }

        /// <summary>
        /// Paging starts at page 0 with a size of 5 by default, and price bounds are optional.
        /// Whether page 0 means the first page is decided by ProductService.
        /// </summary>
        [HttpGet("all-sellable-products-paginator")]
        public async Task<ActionResult<PagedResult<SellableProductResponse>>> GetPagedProducts(
            [FromQuery] int page = 0,
            [FromQuery] int size = 5,
            [FromQuery] string? search = null,
            [FromQuery] long? categoryId = null,
            [FromQuery] SellableProductStatusEnum? status = null,
            [FromQuery] decimal? lowPrice = null,
            [FromQuery] decimal? highPrice = null)
        {
            var pagedResult = await _productService.GetPagedProductsAsync(page, size, search, categoryId, status, lowPrice, highPrice);
            
            var responseItems = pagedResult.Items.Select(SellableProductResponse.FromEntity).ToList();
            // A new PagedResult is built so the count and paging values carry over while the items
            // are swapped for their response form.
            var response = new PagedResult<SellableProductResponse>(responseItems, pagedResult.TotalCount, pagedResult.CurrentPage, pagedResult.PageSize);
            
            return Ok(response);
        }

        // --- GET PRODUCT BY ID ---
        [HttpGet("sellable-product-by-id/{productId:int}")]
        public async Task<ActionResult<SellableProductResponse>> GetProductById(int productId)
        {
            var product = await _productService.GetProductByIdAsync(productId);
            if (product == null)
            {
                return NotFound($"Product with ID {productId} not found.");
            }
            return Ok(SellableProductResponse.FromEntity(product));
        }

        // --- CREATE PRODUCT ---
        [HttpPost("add")]
        public async Task<ActionResult<SellableProductResponse>> CreateProduct([FromBody] CreateSellableProductRequest request)
        {
            // The KeyNotFoundException catch must stay ahead of the Exception catch. This is what
            // makes a missing referenced entity return 400 instead of 500.
            try
            {
                var product = await _productService.CreateProductAsync(request);
                // CreatedAtAction returns 201 with a Location header that points at GetProductById
                // for the new Id.
                return CreatedAtAction(nameof(GetProductById), new { productId = product.Id }, SellableProductResponse.FromEntity(product));
            }
            catch (KeyNotFoundException knf)
            {
                return BadRequest(knf.Message); // Category not found
            }
            catch (Exception e)
            {
                // Any other failure returns 500, and the exception message is put in the body.
                return StatusCode(500, $"Error creating product: {e.Message}");
            }
        }

        // --- UPDATE PRODUCT ---
        [HttpPut("update-sellable-product/{productId:int}")]
        public async Task<ActionResult<SellableProductResponse>> UpdateProduct(int productId, [FromBody] UpdateSellableProductRequest request)
        {
            try
            {
                var updatedProduct = await _productService.UpdateProductAsync(productId, request);
                // Null here means no product has this ID, which gives a 404. A bad referenced ID
                // arrives as an exception instead and gives a 400.
                if (updatedProduct == null)
                {
                    return NotFound($"Product with ID {productId} not found.");
                }
                return Ok(SellableProductResponse.FromEntity(updatedProduct));
            }
            catch (KeyNotFoundException knf)
            {
                return BadRequest(knf.Message); // New Category ID not found
            }
            catch (Exception e)
            {
                return StatusCode(500, $"Error updating product: {e.Message}");
            }
        }

        // --- DELETE PRODUCT ---
        [HttpDelete("delete-sellable-product/{productId:int}")]
        public async Task<IActionResult> DeleteProduct(int productId)
        {
            var deleted = await _productService.DeleteProductAsync(productId);
            // The service signals a missing product with false rather than an exception.
            if (!deleted)
            {
                return NotFound($"Product with ID {productId} not found.");
            }
            return NoContent(); // 204 No Content
        }
        
        // --- IMAGE UPLOAD ENDPOINT ---
        [HttpPost("upload-product-image/{productId:int}")]
        public async Task<ActionResult<ProductImageUploadResponse>> UploadProductImage(int productId, IFormFile image)
        {
            // A missing or zero-byte upload is rejected before anything is written to storage.
            if (image == null || image.Length == 0) 
                return BadRequest("An image file is required.");

            try
            {
                // a) Save the file through the file storage service
                var fileModel = await _fileStorageService.SaveFileAsync(image, "productImages");

                // b) Attach the stored file to the product
                var updatedProduct = await _productService.UpdateProductImageAsync(productId, fileModel);
                
                // The file has already been stored at this point, so a missing product must remove
                // it before the 404. Otherwise the file would stay stored with no product linked
                // to it.
                if (updatedProduct == null)
                {
                    await _fileStorageService.DeleteFileAsync(fileModel.Id); // Clean up file if the product was not found
                    return NotFound($"Product with ID {productId} not found. Image upload failed.");
                }

                // The reply describes the stored file, not the updated product.
                var response = new ProductImageUploadResponse(fileModel);
                return Ok(response);
            }
            catch (Exception ex)
            {
                // Failures in saving, linking or the cleanup delete all surface here as a 500 with
                // the exception message.
                return StatusCode(500, $"Something went wrong during product image upload: {ex.Message}");
            }
        }
    }
}
