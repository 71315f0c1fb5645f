/*
 * Admin HTTP API for customizable products: create, update, list and delete them, and manage their
 * image, mockups, texture slot files, 3D model and UV map files, 3D configuration and branching
 * scenario. The class requires the ADMIN or SUB_ADMIN role, but the read actions marked
 * AllowAnonymous are public. Upload actions first store each file through IFileStorageService in a
 * named folder, then hand the resulting FileModel to CustomizableProductService, which links it to
 * the entity. When the service returns no entity, the image upload and mockup update paths delete
 * the files they just stored. Most actions turn exceptions into 400 responses that carry the
 * message.
 */
using zenneDex.Data;
using zenneDex.DTOs;
using zenneDex.Entities;
using zenneDex.Interfaces;
using zenneDex.Requests.CustomizableProduct;
using zenneDex.Responses;
using zenneDex.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace zenneDex.Controllers
{
    /// <summary>
    /// The [controller] token resolves to the class name without its Controller suffix, which gives
    /// the prefix api/admin/CustomizableProduct.
    /// </summary>
    [ApiController]
    [Route("api/admin/[controller]")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN")]
    public class CustomizableProductController : ControllerBase
    {
        private readonly CustomizableProductService _service;
        private readonly IFileStorageService _fileStorageService;
        private readonly DataContext _context;

        public CustomizableProductController(CustomizableProductService service, IFileStorageService fileStorageService, DataContext context)
        {
            _service = service;
            _fileStorageService = fileStorageService;
            _context = context;
        }

        [HttpPost]
        public async Task<IActionResult> Create([FromBody] CreateCustomizableProductRequest request)
        {
            try
            {
                var product = await _service.CreateProductAsync(request);
                return Ok(product);
            }
            catch (Exception ex)
            {
                // Any failure during creation is reported as 400 with the exception message,
                // whatever its cause.
                return BadRequest(new { message = ex.Message });
            }
        }

        [HttpPut("{id}")]
        public async Task<IActionResult> Update(long id, [FromBody] UpdateCustomizableProductRequest request)
        {
            try
            {
                var product = await _service.UpdateProductAsync(id, request);
                return Ok(product);
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        /// <summary>
        /// AllowAnonymous overrides the class-level role requirement, so anyone can call this
        /// lookup.
        /// </summary>
        [HttpGet("{id}")]
        [AllowAnonymous]
        public async Task<IActionResult> GetById(long id)
        {
            try
            {
                var product = await _service.GetProductByIdAsync(id);
                return Ok(product);
            }
            catch (Exception ex)
            {
                // Every exception here is reported as 404, not only a missing product.
                return NotFound(new { message = ex.Message });
            }
        }

        [HttpGet("get-all-product-details-by-id/{id}")]
        [AllowAnonymous]
        public async Task<IActionResult> GetWithDetailsById(long id)
        {
            try
            {
                var product = await _service.GetProductDetailByIdAsync(id);
                return Ok(product);
            }
            catch (KeyNotFoundException ex)
            {
                // Unlike GetById, only a KeyNotFoundException maps to 404; other failures become
                // 500.
                return NotFound(new { message = ex.Message });
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { message = ex.Message });
            }
        }

        [HttpGet]
        [AllowAnonymous]
        public async Task<IActionResult> GetAll([FromQuery] bool includeArchived = false)
        {
            // includeArchived is false when the query omits it, and it is passed to the service
            // unchanged.
            var products = await _service.GetAllProductsAsync(includeArchived);
            return Ok(products);
        }

        [HttpGet("category/{categoryId}")]
        [AllowAnonymous]
        public async Task<IActionResult> GetByCategory(long categoryId)
        {
            var products = await _service.GetProductsByCategoryAsync(categoryId);
            return Ok(products);
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> Delete(long id)
        {
            // This action has no try/catch, so service exceptions reach the framework's error
            // handling. A false result is answered with 404.
            bool result = await _service.DeleteProductAsync(id);
            if (!result) return NotFound(new { message = "Product not found" });

            return Ok(new { message = "Product deleted successfully" });
        }

        /// <summary>
        /// The :long constraint keeps non-numeric IDs from matching this route.
        /// </summary>
        [HttpPost("upload-image/{productId:long}")]
        public async Task<ActionResult<ProductImageUploadResponse>> UploadProductImage(long productId, IFormFile image)
        {
            // A missing file or an empty one (Length 0) is rejected before anything is stored.
            if (image == null || image.Length == 0)
            {
                return BadRequest("An image file is required.");
            }

            try
            {
                // The file is stored before the product is looked up, so the service receives a
                // FileModel that already has an ID it can link.
                FileModel fileModel = await _fileStorageService.SaveFileAsync(image, "customizableProductImages");

                var updatedProduct = await _service.UpdateProductImageAsync(productId, fileModel);

                if (updatedProduct == null)
                {
                    // When the product is missing, the stored image is deleted again so it does
                    // not stay in storage with no product pointing to it.
                    await _fileStorageService.DeleteFileAsync(fileModel.Id);
                    return NotFound($"Customizable Product with ID {productId} not found. Image upload failed.");
                }

                var response = new ProductImageUploadResponse(fileModel);
                return Ok(response);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, $"Something went wrong during customizable product image upload: {ex.Message}");
            }
        }

        /// <summary>
        /// The mockup file and the optional thumbnail arrive as form files, while the name and the
        /// design and print sizes come from the query string. Here the sizes are plain doubles and
        /// are passed to the service as bound.
        /// </summary>
        [HttpPost("{productId}/add-mockup")]
        public async Task<IActionResult> AddMockup(long productId, IFormFile file, IFormFile? thumbnail, [FromQuery] string? name, [FromQuery] double designWidth, [FromQuery] double designHeight, [FromQuery] double printWidth, [FromQuery] double printHeight)
        {
            // This check runs before any storage, so nothing is saved when the mockup file is
            // absent. The thumbnail may be null.
            if (file == null) return BadRequest("Mockup file is required");

            try
            {
                var fileModel = await _fileStorageService.SaveFileAsync(file, "productMockups");
                
                FileModel? thumbFileModel = null;
                if (thumbnail != null)
                {
                    // The thumbnail goes into the same productMockups folder as the mockup file.
                    thumbFileModel = await _fileStorageService.SaveFileAsync(thumbnail, "productMockups");
                }

                var mockup = await _service.AddMockupToProductAsync(productId, fileModel, thumbFileModel, name, designWidth, designHeight, printWidth, printHeight);
                return Ok(mockup);
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        /// <summary>
        /// Every input is optional here. A file, thumbnail, name or size that is not sent reaches
        /// the service as null, unlike AddMockup, where the sizes are non-nullable doubles.
        /// </summary>
        [HttpPut("update-mockup/{mockupId}")]
        public async Task<IActionResult> UpdateMockup(long mockupId, IFormFile? file, IFormFile? thumbnail, [FromQuery] string? name, [FromQuery] double? designWidth, [FromQuery] double? designHeight, [FromQuery] double? printWidth, [FromQuery] double? printHeight)
        {
            try
            {
                // Only files that were actually stored get a FileModel, so only those are deleted
                // in the not-found branch below.
                FileModel? fileModel = null;
                if (file != null)
                {
                    fileModel = await _fileStorageService.SaveFileAsync(file, "productMockups");
                }
                
                FileModel? thumbFileModel = null;
                if (thumbnail != null)
                {
                    thumbFileModel = await _fileStorageService.SaveFileAsync(thumbnail, "productMockups");
                }

                var updatedMockup = await _service.UpdateMockupAsync(mockupId, fileModel, thumbFileModel, name, designWidth, designHeight, printWidth, printHeight);
                // A null result maps to 404, and the files saved above are deleted again.
                if (updatedMockup == null)
                {
                    if (fileModel != null) await _fileStorageService.DeleteFileAsync(fileModel.Id);
                    if (thumbFileModel != null) await _fileStorageService.DeleteFileAsync(thumbFileModel.Id);
                    return NotFound("Mockup not found");
                }

                return Ok(updatedMockup);
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        [HttpDelete("delete-mockup/{mockupId}")]
        public async Task<IActionResult> DeleteMockup(long mockupId)
        {
            try
            {
                // A false result from the service maps to 404, and any exception maps to 400.
                var result = await _service.DeleteMockupAsync(mockupId);
                if (!result) return NotFound("Mockup not found");
                return Ok(new { message = "Mockup and associated file deleted successfully" });
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        /// <summary>
        /// The Requests. prefix is needed because only zenneDex.Requests.CustomizableProduct is
        /// imported here. The name is resolved through the enclosing zenneDex namespaces.
        /// </summary>
        [HttpPatch("{productId}/3d-config")]
        public async Task<IActionResult> Patch3DConfig(long productId, [FromBody] Requests.Patch3DRequest request)
        {
            try
            {
                var product = await _service.Patch3DConfiguration(productId, request);
                // A null product maps to 404; exceptions from the service become 400.
                if (product == null) return NotFound(new { message = "Product not found" });
                
                return Ok(product);
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        [HttpGet("{productId}/3d-data")]
        [AllowAnonymous]
        public async Task<IActionResult> Get3DData(long productId)
        {
            try
            {
                // This public read returns the product's 3D data. A null result is answered with
                // 404.
                var data = await _service.GetProduct3DData(productId);
                if (data == null) return NotFound(new { message = "Product not found" });
                
                return Ok(data);
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }
        [HttpPut("update-texture-slot-file/{textureSlotId}")]
        public async Task<IActionResult> UpdateTextureSlotFile(long textureSlotId, IFormFile file)
        {
            try
            {
                // When no file is bound, the service is called with a null FileModel.
                FileModel? fileModel = null;
                if (file != null)
                {
                    fileModel = await _fileStorageService.SaveFileAsync(file, "textureSlotFiles");
                }

                var updatedSlot = await _service.UpdateTextureSlotFileAsync(textureSlotId, fileModel);
                return Ok(updatedSlot);
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        [HttpPut("{productId}/update-3d-files")]
        public async Task<IActionResult> Update3DFiles(long productId, IFormFile? uvMapImage, IFormFile? threeDModelFile)
        {
            try
            {
                // Either file may be sent alone. Each file that is present is stored in its own
                // folder, uvMaps or 3dModels, and an absent one is passed to the service as null.
                FileModel? uvMapModel = null;
                FileModel? threeDModel = null;

                if (uvMapImage != null)
                {
                    uvMapModel = await _fileStorageService.SaveFileAsync(uvMapImage, "uvMaps");
                }

                if (threeDModelFile != null)
                {
                    threeDModel = await _fileStorageService.SaveFileAsync(threeDModelFile, "3dModels");
                }

                var updatedProduct = await _service.Update3DFilesAsync(productId, uvMapModel, threeDModel);
                return Ok(updatedProduct);
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        /// <summary>
        /// The leading slash makes this route absolute, so it is served at /branching-scenario/{id}
        /// instead of under the api/admin/CustomizableProduct prefix. The class role requirement
        /// still applies.
        /// </summary>
        [HttpPost("/branching-scenario/{id}")]
        public async Task<IActionResult> SyncScenario(long id, [FromBody] zenneDex.Requests.SyncBranchingScenarioRequest request)
        {
            try
            {
                // A false result from the service is answered with 404, and exceptions with 400.
                bool result = await _service.SyncBranchingScenarioAsync(id, request);
                if (!result) return NotFound("Product not found");

                return Ok(new { message = "Branching scenario updated and enabled successfully." });
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }

        [HttpDelete("disable-branching/{id}")]
        public async Task<IActionResult> DisableBranching(long id)
        {
            try
            {
                // This action is a DELETE that takes only the product ID. A false result from the
                // service maps to 404.
                bool result = await _service.DisableBranchingAsync(id);
                if (!result) return NotFound("Product not found");

                return Ok(new { message = "Branching disabled and reset to normal order." });
            }
            catch (Exception ex)
            {
                return BadRequest(new { message = ex.Message });
            }
        }
    }
}
