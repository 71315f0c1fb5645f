/*
 * Provides admin endpoints for carousel items: a list that can be filtered by status, lookup by
 * id, create, update, delete and image upload. When an item is created it gets a display order. A
 * positive requested order must not already be in use, otherwise the request is answered with 406.
 * If no order is given, CarouselService supplies the next one. Null text lists and a null redirect
 * URL are replaced with empty values before the item is added. The image upload saves the file
 * first, then links it to the item, and deletes the file again if the item is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using zenneDex.DTOs;
using zenneDex.Entities;
using zenneDex.Requests;
using zenneDex.Services;
using Microsoft.AspNetCore.Authorization;
using zenneDex.Responses;
using Microsoft.AspNetCore.Http;
using zenneDex.Interfaces;

namespace zenneDex.Controllers
{
    /// <summary>
    /// The [controller] token resolves to "Carousel", so the routes are api/Carousel/..., unlike
    /// the versioned cms routes.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN")]
    public class CarouselController : ControllerBase
    {
        private readonly CarouselService _service;
        private readonly IFileStorageService _fileStorageService;

        public CarouselController(CarouselService service, IFileStorageService fileStorageService)
        {
            _service = service;
            _fileStorageService = fileStorageService;
        }

        [HttpGet("get-all-list")]
        public async Task<IActionResult> GetAll([FromQuery] bool? status = null)
        {
            // A null status is passed on to the service unchanged; the service decides what an
            // unfiltered list means.
            var list = await _service.GetAllFIltredAsync(status);
            return Ok(list);
        }

        [HttpGet("get-by-id/{id}")]
        public async Task<IActionResult> GetById(long id)
        {
            var item = await _service.GetByIdAsync(id);
            // A null item gives 404; otherwise the item is returned as the service produced it,
            // with no mapping to a response type.
            return item != null ? Ok(item) : NotFound();
        }

        [HttpPost]
        public async Task<IActionResult> Create([FromBody] CarouselRequest request)
        {
            // An absent body is answered with 400 before any order lookup happens.
            if (request == null)
                return BadRequest("Request cannot be null.");

            // If user provided an order, check if it exists.
            int nextOrder;
            // Zero or negative counts as "no order given"; for example, Order 3 when an item
            // already has 3 gives 406, while Order 0 takes the service's next order.
            if (request.Order > 0)
            {
                bool exists = await _service.DoesOrderExistAsync(request.Order);
                if (exists)
                {
                    // HTTP 406 Not Acceptable for duplicate order
                    return new ObjectResult($"Carousel with order {request.Order} already exists.")
                    {
                        StatusCode = 406
                    };
                }

                // The requested order is used only after the uniqueness check has passed.
                nextOrder = request.Order;
            }
            else
            {
                // User didn’t provide an order; compute new max+1.
                nextOrder = await _service.GetNextOrderAsync();
            }

            // The null defaults mean AddAsync always receives non-null lists and a non-null URL.
            var result = await _service.AddAsync(
                request.Title ?? new List<DynamicValueDto>(),
                request.Description ?? new List<DynamicValueDto>(),
                request.ButtonText ?? new List<DynamicValueDto>(),
                request.RedirectUrl ?? string.Empty,
                nextOrder,
                request.Status
            );

            // Returns 201 with a Location header that points to the get-by-id route for the new
            // item.
            return CreatedAtAction(nameof(GetById), new { id = result.Id }, result);
        }

        [HttpPatch("update/{id}")]
        public async Task<IActionResult> Update(long id, [FromBody] CarouselRequest request)
        {
            // Unlike Create, this action does no order check and fills in no defaults; the request
            // fields go to UpdateAsync as received.
            var result = await _service.UpdateAsync(
                id,
                request.Title,
                request.Description,
                request.ButtonText,
                request.RedirectUrl,
                request.Order,
                request.Status
            );

            // A null result means no item has this id, and the action answers 404.
            return result != null ? Ok(result) : NotFound();
        }

        [HttpDelete("delete/{id}")]
        public async Task<IActionResult> Delete(long id)
        {
            // The service reports deletion as a bool: true gives 204, false gives 404.
            var success = await _service.DeleteAsync(id);
            return success ? NoContent() : NotFound();
        }

        // POST: api/Carousel/upload-carousel-image/{carouselId}
        [HttpPost("upload-carousel-image/{carouselId:long}")]
        public async Task<ActionResult<ProductImageUploadResponse>> UploadCarouselImage(
        long carouselId,
        IFormFile image
        )
        {
            // A null or empty file is rejected with 400 before storage is touched.
            if (image == null || image.Length == 0)
            {
                return BadRequest("An image file is required.");
            }

            // The file is stored under "carouselImages" before the item is looked up, so the
            // not-found branch below must remove it.
            try
            {
                // Save the new image using the general file storage service
                var fileModel = await _fileStorageService.SaveFileAsync(image, "carouselImages");

                // Now, update the carousel item with this image
                var updatedCarousel = await _service.UpdateCarouselImageAsync(carouselId, fileModel);

                if (updatedCarousel == null)
                {
                    // The file just saved is deleted by its Id before the 404 is returned.
                    await _fileStorageService.DeleteFileAsync(fileModel.Id); // Clean up the orphaned file
                    return NotFound($"Carousel with ID {carouselId} not found. Image upload failed.");
                }

                // The stored file is wrapped in a ProductImageUploadResponse, the response type
                // this action declares.
                var response = new ProductImageUploadResponse(fileModel);
                return Ok(response);
            }
            catch (Exception ex)
            {
                // Any exception from saving, linking or cleanup is returned as a 500 that includes
                // the exception message.
                return StatusCode(500, $"Something went wrong during category image upload: {ex.Message}");
            }
        }

    }
}
