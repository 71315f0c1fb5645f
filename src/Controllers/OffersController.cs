/*
 * Serves admin and sub-admin endpoints for offers. Listing, optional active, featured and public
 * filters, lookup by id, create, update, delete and status change all go through OfferService, and
 * this controller turns the result or exception into a 200, 201, 204, 400, 404 or 500 reply. The
 * two upload actions work on the data context and file storage directly. Each stores an image in a
 * folder, points an offer or offer product at the new file id, and deletes files so that a failed
 * request leaves no new upload behind and a replaced image is removed.
 */
using zenneDex.Constants;
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.Interfaces;
using zenneDex.Requests;
using zenneDex.Responses;
using zenneDex.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace zenneDex.Controllers
{
    /// <summary>
    /// The class-level role attribute applies to every action, so each endpoint needs ADMIN or
    /// SUB_ADMIN.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [Authorize(Roles = "ADMIN,SUB_ADMIN")]
    public class OffersController : ControllerBase
    {
        private readonly OfferService _offerService;
        private readonly IFileStorageService _fileStorageService;
        /// <summary>
        /// Only the two upload actions use the context; they rely on its change tracking so that
        /// SaveChangesAsync writes the new image id set on a loaded entity.
        /// </summary>
        private readonly DataContext _context;
        public OffersController(DataContext context, IFileStorageService fileStorageService, OfferService offerService)
        {
            _offerService = offerService;
            _fileStorageService = fileStorageService;
            _context = context;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<Offer>>> GetAll()
        {

            var offers = await _offerService.GetAllOffersAsync();
            return Ok(offers);
        }

        // Get filtered offers
        [HttpGet("get-with-filters")]
        public async Task<ActionResult<IEnumerable<Offer>>> GetAll(
            [FromQuery] bool? active,
            [FromQuery] bool? isFeatured,
            [FromQuery] bool? isPublic)
        {
            // A filter left out of the query string arrives as null and is passed on unchanged, so
            // the service decides what an absent filter means; the separate route keeps this
            // overload from clashing with the plain GET.
            var offers = await _offerService.GetAllOffersAsync(active, isFeatured, isPublic);
            return Ok(offers);
        }

        [HttpGet("{id}")]
        public async Task<ActionResult<Offer>> GetById(int id)
        {
            var offer = await _offerService.GetOfferByIdAsync(id);
            if (offer == null)
            {
                return NotFound();
            }
            return Ok(offer);
        }

        [HttpPost]
        public async Task<ActionResult<Offer>> Create([FromBody] CreateOfferRequest request)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                var createdOffer = await _offerService.CreateOfferAsync(request);
                // The 201 reply carries a Location header built from GetById and the new Id, with
                // the created offer as body.
                return CreatedAtAction(nameof(GetById), new { id = createdOffer.Id }, createdOffer);
            }
            catch (Exception ex)
            {
                // Any failure from the service becomes a 500 whose text includes the exception
                // message.
                return StatusCode(StatusCodes.Status500InternalServerError, "Internal server error: " + ex.Message);
            }
        }

        [HttpPut("{id}")]
        public async Task<ActionResult<Offer>> Update(int id, [FromBody] UpdateOfferRequest request)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // The service signals a missing offer with KeyNotFoundException, mapped to 404;
                // that catch must stay ahead of the general Exception catch.
                var updatedOffer = await _offerService.UpdateOfferAsync(id, request);
                return Ok(updatedOffer);
            }
            catch (KeyNotFoundException)
            {
                return NotFound();
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, "Internal server error: " + ex.Message);
            }
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> Delete(int id)
        {
            try
            {
                // Same mapping as Update: success is 204 with no body, KeyNotFoundException is
                // 404, anything else is 500.
                await _offerService.DeleteOfferAsync(id);
                return NoContent();
            }
            catch (KeyNotFoundException)
            {
                return NotFound();
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, "Internal server error: " + ex.Message);
            }
        }

        [HttpPatch("{id}/status")]
        public async Task<IActionResult> ChangeStatus(int id, [FromBody] StatusChangeRequest request)
        {
            // A null or empty Status is refused with 400 before the service is called; any other
            // string is passed on unchanged.
            if (string.IsNullOrEmpty(request.Status))
            {
                return BadRequest("Status field is required.");
            }
            try
            {
                await _offerService.ChangeOfferStatusAsync(id, request.Status);
                return NoContent();
            }
            catch (KeyNotFoundException)
            {
                return NotFound();
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, "Internal server error: " + ex.Message);
            }
        }

        // --- START: Offer Banner Image Upload ---

        [HttpPost("upload-banner-image/{offerId:int}")]
        public async Task<ActionResult<ProductImageUploadResponse>> UploadOfferBannerImage(int offerId, IFormFile image)
        {
            if (image == null || image.Length == 0)
                return BadRequest("An image file is required.");

            // The offer is loaded through the context so it is tracked, letting SaveChangesAsync
            // below persist the new BannerImageId without an explicit update call.
            var offer = await _context.Offers.FirstOrDefaultAsync(o => o.Id == offerId);
            if (offer == null)
                return NotFound($"Offer with ID {offerId} not found.");

            FileModel? fileModel = null;
            try
            {
                fileModel = await _fileStorageService.SaveFileAsync(image, "offers"); // Save to a dedicated "offers" folder

                // The old id is kept before it is overwritten: with BannerImageId 7 and new file
                // 12, the row is saved holding 12, and file 7 is deleted only afterwards.
                var oldBannerImageId = offer.BannerImageId;
                offer.BannerImageId = fileModel.Id;
                offer.UpdatedAt = DateTime.UtcNow;
                await _context.SaveChangesAsync();

                // The old banner goes only once the offer points at the new one.
                if (oldBannerImageId.HasValue)
                    try { await _fileStorageService.DeleteFileAsync(oldBannerImageId.Value); } catch { }

                // A failure while deleting the old file is swallowed, so the upload still answers
                // 200 and that file can stay in storage.
                var response = new ProductImageUploadResponse(fileModel);
                return Ok(response);
            }
            catch (Exception ex)
            {
                // If anything fails after the new file was stored, including the save, that file
                // is removed best-effort and the offer row keeps its previous image id because the
                // save never completed.
                if (fileModel != null)
                    try { await _fileStorageService.DeleteFileAsync(fileModel.Id); } catch { }

                return StatusCode(StatusCodes.Status500InternalServerError,
                    $"Something went wrong during offer banner image upload: {ex.Message}");
            }
        }

// --- START: Offer Product Image Upload ---

        [HttpPost("upload-product-image/{offerProductId:int}")]
        public async Task<ActionResult<ProductImageUploadResponse>> UploadOfferProductImage(int offerProductId, IFormFile image)
        {
            if (image == null || image.Length == 0)
                return BadRequest("An image file is required.");

            var offerProduct = await _context.OfferProducts.FirstOrDefaultAsync(op => op.Id == offerProductId);
            if (offerProduct == null)
                return NotFound($"Offer Product with ID {offerProductId} not found.");

            FileModel? fileModel = null;
            try
            {
                fileModel = await _fileStorageService.SaveFileAsync(image, "offerProducts"); // Save to a dedicated "offerProducts" folder

                // Here the old image is deleted before the new id is saved. If that delete throws,
                // the catch removes the new file and the row keeps its old ProductImageId, since
                // SaveChangesAsync is never reached.
                if (offerProduct.ProductImageId.HasValue)
                    await _fileStorageService.DeleteFileAsync(offerProduct.ProductImageId.Value);

                offerProduct.ProductImageId = fileModel.Id;
                await _context.SaveChangesAsync();

                var response = new ProductImageUploadResponse(fileModel);
                return Ok(response);
            }
            catch (Exception ex)
            {
                if (fileModel != null)
                    try { await _fileStorageService.DeleteFileAsync(fileModel.Id); } catch { }

                return StatusCode(StatusCodes.Status500InternalServerError,
                    $"Something went wrong during offer product image upload: {ex.Message}");
            }
        }
    }
}
