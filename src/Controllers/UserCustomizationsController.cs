/*
 * Serves HTTP endpoints under api/UserCustomizations that let a signed-in user start, resume, add
 * steps to, complete, list, update and delete customizations of a product, and upload mockup
 * files. Every action needs one of the ADMIN, SUB_ADMIN or USER roles, and the admin listing also
 * needs ADMIN. Actions on the caller's own data turn the Name claim into a user through
 * UserService. Actions that take a customization id first load that customization and check
 * ownership with IsOwnerOrStaffAsync. The work itself goes to IUserCustomizationService, and its
 * exceptions become status codes: KeyNotFoundException gives 404, InvalidOperationException gives
 * 400 where it is caught, and anything else gives 500. Entities pass through the private Map
 * methods and leave as DTOs.
 */
using zenneDex.DTOs;
using zenneDex.Enums;
using zenneDex.Interfaces;
using zenneDex.Requests;
using zenneDex.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;
using zenneDex.Utils;

namespace zenneDex.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN,USER")]
    public class UserCustomizationsController : ControllerBase
    {
        /// <summary>
        /// Does the customization work; its KeyNotFoundException and InvalidOperationException are
        /// what the actions below turn into 404 and 400.
        /// </summary>
        private readonly IUserCustomizationService _customizationService;
        /// <summary>
        /// Concrete UserService rather than an interface; resolves the Name claim to a user and
        /// also handles uploaded files.
        /// </summary>
        private readonly UserService _userService;
        private readonly ILogger<UserCustomizationsController> _logger;

        public UserCustomizationsController(IUserCustomizationService customizationService, ILogger<UserCustomizationsController> logger,UserService userService)
        {
            _customizationService = customizationService;
            _logger = logger;
            _userService = userService;
        }

        /// <summary>
        /// Starts a customization for the caller on a product with its first steps and answers 201
        /// with a Location pointing at GetCustomizationById.
        /// </summary>
        [HttpPost("create-costomization")]
        public async Task<ActionResult<UserCustomizationDto>> CreateCustomization([FromBody] CreateAndSaveStepsRequest request)
        {
            try
            {
                // The Name claim identifies the caller; a missing or empty value gives 401 before
                // any database lookup.
                var username = User.FindFirstValue(ClaimTypes.Name);

                if (string.IsNullOrEmpty(username))
                {
                    return Unauthorized("Username claim not found in token.");
                }

                // Fetch user by username
                var user = await _userService.FindByUsernameAsync(username);

                // The token is valid but no user matches its name, so this gives 404 rather than
                // 401.
                if (user == null)
                {
                    return NotFound("User not found.");
                }
                // The body is checked only after the user is found, so an unknown user gets 404
                // even when the body is also invalid.
                if (request.ProductId <= 0)
                    return BadRequest("ProductId is required and must be greater than 0");

                // Steps must be non-null and hold at least one item; an empty list gives 400 just
                // like a missing one.
                if (request.Steps == null || !request.Steps.Any())
                    return BadRequest("At least one step is required");
            var customization = await _customizationService.CreateAndSaveStepsAsync(
                user.Id,
                request.ProductId,
                request.Steps);

            // The anonymous object's customizationId must match GetCustomizationById's route
            // parameter name, or the Location URL cannot be built.
            return CreatedAtAction(nameof(GetCustomizationById), new { customizationId = customization.Id }, MapToDto(customization));
        }
        catch (KeyNotFoundException ex)
        {
            // Any KeyNotFoundException from the service is logged as a missing product and
            // returned as 404 with its message.
            _logger.LogWarning($"Product not found: {ex.Message}");
            return NotFound(ex.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error creating customization: {ex.Message}");
            // Other failures reach the client only as this fixed text; the detail goes to the log
            // alone.
            return StatusCode(500, "An error occurred while creating the customization");
        }
    }

     // Get Last "in_progress" Customization
    [HttpGet("user/last-customization-in-progress/{productId}")]
    public async Task<ActionResult<UserCustomizationDto>> GetLastInProgressCustomization(long productId)
    {
        try
        {
                // Same claim-to-user steps as CreateCustomization: 401 without a Name claim, 404
                // for an unknown user.
                var username = User.FindFirstValue(ClaimTypes.Name);

                if (string.IsNullOrEmpty(username))
                {
                    return Unauthorized("Username claim not found in token.");
                }

                // Fetch user by username
                var user = await _userService.FindByUsernameAsync(username);

                if (user == null)
                {
                    return NotFound("User not found.");
                }
            // Asks the service for the caller's latest in-progress customization of this product
            // id.
            var customization = await _customizationService.GetLastInProgressCustomizationByUserAsync(user.Id, productId);

            // No match gives 400, not 404; there is no KeyNotFoundException handler here, so a
            // throw of that kind from the service would give 500.
            if (customization == null)
                return BadRequest("No in-progress customization found for this user");

            return Ok(MapToDto(customization));
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error fetching last in-progress customization: {ex.Message}");
            return StatusCode(500, "An error occurred while fetching the customization");
        }
    }

     // Save Step
    [HttpPost("save-new-step-in-customization/{customizationId}")]
    public async Task<ActionResult<UserCustomizationDto>> SaveStep(Guid customizationId, [FromBody] SaveCustomizationStepRequest request)
    {
        try
        {
            // StepName is checked before the ownership lookup, so a blank name gives 400 even for
            // an unknown id.
            if (string.IsNullOrWhiteSpace(request.StepName))
                return BadRequest("StepName is required");

            // Loads the customization to check ownership; an unknown id throws
            // KeyNotFoundException, which is caught below as 404, and a caller who fails the check
            // gets 403.
            if (!await IsOwnerOrStaffAsync(customizationId)) return Forbid();
            var customization = await _customizationService.SaveStepAsync(customizationId, request);
            return Ok(MapToDto(customization));
        }
        catch (KeyNotFoundException ex)
        {
            _logger.LogWarning($"Customization not found: {ex.Message}");
            return NotFound(ex.Message);
        }
        catch (InvalidOperationException ex)
        {
            _logger.LogWarning($"Invalid operation: {ex.Message}");
            return BadRequest(ex.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error saving step: {ex.Message}");
            return StatusCode(500, "An error occurred while saving the step");
        }
    }

     // Complete Customization
    [HttpPost("make-customization-status-compleate/{customizationId}")]
    public async Task<ActionResult<UserCustomizationDto>> CompleteCustomization(Guid customizationId)
    {
        try
        {
            if (!await IsOwnerOrStaffAsync(customizationId)) return Forbid();
            // The service gets only the id; the customization loaded for the ownership check is
            // not passed along.
            var customization = await _customizationService.CompleteCustomizationAsync(customizationId);
            return Ok(MapToDto(customization));
        }
        catch (KeyNotFoundException ex)
        {
            _logger.LogWarning($"Customization not found: {ex.Message}");
            return NotFound(ex.Message);
        }
        catch (InvalidOperationException ex)
        {
            _logger.LogWarning($"Invalid operation: {ex.Message}");
            return BadRequest(ex.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error completing customization: {ex.Message}");
            return StatusCode(500, "An error occurred while completing the customization");
        }
    }

     // Get Customization By ID
    [HttpGet("get-customization-by-id/{customizationId}")]
    public async Task<ActionResult<UserCustomizationDto>> GetCustomizationById(Guid customizationId)
    {
        try
        {
            // The customization is loaded twice, once for the check and once for the reply, both
            // with the same call.
            if (!await IsOwnerOrStaffAsync(customizationId)) return Forbid();
            var customization = await _customizationService.GetUserCustomizationByIdAsync(customizationId);
            return Ok(MapToDto(customization));
        }
        catch (KeyNotFoundException ex)
        {
            // A missing id is answered with 404 without writing a log entry, unlike SaveStep and
            // CompleteCustomization.
            return NotFound(ex.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error fetching customization: {ex.Message}");
            return StatusCode(500, "An error occurred while fetching the customization");
        }
    }

    // Get All User Customizations
    [HttpGet("user-all-compleate-customizations/customizations")]
    public async Task<ActionResult<IEnumerable<UserCustomizationDto>>> GetUserCustomizations()
    {
        try
        {
                var username = User.FindFirstValue(ClaimTypes.Name);

                if (string.IsNullOrEmpty(username))
                {
                    return Unauthorized("Username claim not found in token.");
                }

                // Fetch user by username
                var user = await _userService.FindByUsernameAsync(username);

                if (user == null)
                {
                    return NotFound("User not found.");
                }
            // The list is whatever the service returns for this user id; this action applies no
            // status filter of its own.
            var customizations = await _customizationService.GetUserCustomizationsByUserIdAsync(user.Id);
            // Select(MapToDto) is deferred, so the DTOs are built while the response is
            // serialized, after this try block has already returned.
            return Ok(customizations.Select(MapToDto));
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error fetching user customizations: {ex.Message}");
            return StatusCode(500, "An error occurred while fetching customizations");
        }
    }

     // Get User Customizations By Product
    [HttpGet("user/all-compleate-customizations-product/{productId}")]
    public async Task<ActionResult<IEnumerable<UserCustomizationDto>>> GetUserCustomizationsByProduct(long productId)
    {
        try
        {
            var username = User.FindFirstValue(ClaimTypes.Name);

                if (string.IsNullOrEmpty(username))
                {
                    return Unauthorized("Username claim not found in token.");
                }

                // Fetch user by username
                var user = await _userService.FindByUsernameAsync(username);

                if (user == null)
                {
                    return NotFound("User not found.");
                }
            // Filters by caller and product; unlike CreateCustomization, productId goes to the
            // service without a positive-value check.
            var customizations = await _customizationService.GetUserCustomizationsByProductAsync(user.Id, productId);
            return Ok(customizations.Select(MapToDto));
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error fetching customizations by product: {ex.Message}");
            return StatusCode(500, "An error occurred while fetching customizations");
        }
    }

     // Get All Completed Customizations
    [HttpGet("admin/all")]
    [Authorize(Roles = "ADMIN")]
    public async Task<ActionResult<IEnumerable<UserCustomizationDto>>> GetAllCompletedCustomizations()
    {
        try
        {
            // The service call takes no user id, so the result is not limited to the caller.
            var customizations = await _customizationService.GetAllCompletedCustomizationsAsync();
            return Ok(customizations.Select(MapToDto));
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error fetching all customizations: {ex.Message}");
            return StatusCode(500, "An error occurred while fetching customizations");
        }
    }

    // Update Customization and Steps
    [HttpPut("update-customization/{customizationId}")]
    public async Task<ActionResult<UserCustomizationDto>> UpdateCustomization(Guid customizationId, [FromBody] UpdateCustomizationRequest request)
    {
        try
        {
            if (!await IsOwnerOrStaffAsync(customizationId)) return Forbid();
            var customization = await _customizationService.UpdateCustomizationAsync(customizationId, request);
            return Ok(MapToDto(customization));
        }
        catch (KeyNotFoundException ex)
        {
            // Only KeyNotFoundException is mapped here; an InvalidOperationException from the
            // update falls through to the 500 handler.
            return NotFound(ex.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error updating customization: {ex.Message}");
            return StatusCode(500, "An error occurred while updating the customization");
        }
    }

    // Delete Customization
    [HttpDelete("delete-customization/{customizationId}")]
    public async Task<IActionResult> DeleteCustomization(Guid customizationId)
    {
        try
        {
            if (!await IsOwnerOrStaffAsync(customizationId)) return Forbid();
            await _customizationService.DeleteCustomizationAsync(customizationId);
            // Returns 204 with no body; an unknown id has already become 404 through the ownership
            // check.
            return NoContent();
        }
        catch (KeyNotFoundException ex)
        {
            return NotFound(ex.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error deleting customization: {ex.Message}");
            return StatusCode(500, "An error occurred while deleting the customization");
        }
    }


        /// <summary>
        /// Whether the caller may reach this customization; an unknown id throws
        /// KeyNotFoundException.
        /// </summary>
        private async Task<bool> IsOwnerOrStaffAsync(Guid customizationId) =>
            User.IsOwnerOrStaff((await _customizationService.GetUserCustomizationByIdAsync(customizationId)).UserId);

        #region Mapping Methods

        /// <summary>
        /// Status goes out as the enum name, for example "InProgress", and Steps stays null, not
        /// empty, when the entity's Steps is null.
        /// </summary>
        private UserCustomizationDto MapToDto(Entities.UserCustomization customization)
        {
            return new UserCustomizationDto
            {
                Id = customization.Id,
                UserId = customization.UserId,
                ProductId = customization.ProductId,
                ProgressId = customization.ProgressId,
                Status = customization.Status.ToString(),
                StartedAt = customization.StartedAt,
                CompletedAt = customization.CompletedAt,
                TotalPrice = customization.TotalPrice,
                OrderId = customization.OrderId,
                CreatedAt = customization.CreatedAt,
                UpdatedAt = customization.UpdatedAt,
                Steps = customization.Steps?.Select(s => MapStepToDto(s)).ToList()
            };
        }
        /// <summary>
        /// Null FieldValues stay null, and a step without a UserMockup maps to a null mockup.
        /// </summary>
        private UserCustomizationStepDto MapStepToDto(Entities.UserCustomizationStep step)
        {
            return new UserCustomizationStepDto
            {
                Id = step.Id,
                UserCustomizationId = step.UserCustomizationId,
                StepId = step.StepId,
                StepOrder = step.StepOrder,
                StepName = step.StepName,
                IsCompleted = step.IsCompleted,
                CompletedAt = step.CompletedAt,
                FieldValues = step.FieldValues?.Select(fv => MapFieldValueToDto(fv)).ToList(),
                UserMockup = step.UserMockup != null ? MapMockupToDto(step.UserMockup) : null,
                CreatedAt = step.CreatedAt,
                UpdatedAt = step.UpdatedAt
            };
        }

        /// <summary>
        /// InputType is sent by name: InputTypeEnum.TextArea, value 2, goes out as "TextArea", so
        /// clients never see the numbers.
        /// </summary>
        private UserCustomizationFieldValueDto MapFieldValueToDto(Entities.UserCustomizationFieldValue fieldValue)
        {
            return new UserCustomizationFieldValueDto
            {
                Id = fieldValue.Id,
                UserCustomizationStepId = fieldValue.UserCustomizationStepId,
                FormElementId = fieldValue.FormElementId,
                FieldName = fieldValue.FieldName,
                FieldLabel = fieldValue.FieldLabel,
                InputType = fieldValue.InputType.ToString(),
                FieldValue = fieldValue.FieldValue,
                CreatedAt = fieldValue.CreatedAt,
                UpdatedAt = fieldValue.UpdatedAt
            };
        }

        /// <summary>
        /// File and Thumbnail are mapped only when loaded, but their ids are always copied, so a
        /// DTO can carry FileId with File null.
        /// </summary>
        private UserMockupDto MapMockupToDto(Entities.UserMockup mockup)
        {
            return new UserMockupDto
            {
                Id = mockup.Id,
                UserCustomizationStepId = mockup.UserCustomizationStepId,
                PrintWidth = mockup.PrintWidth,
                PrintHeight = mockup.PrintHeight,
                FileId = mockup.FileId,
                File = mockup.File != null ? MapFileToDto(mockup.File) : null,
                ThumbnailFileId = mockup.ThumbnailFileId,
                Thumbnail = mockup.Thumbnail != null ? MapFileToDto(mockup.Thumbnail) : null,
                Timestamp = mockup.Timestamp
            };
        }

        /// <summary>
        /// Copies the file's metadata field by field and follows no related data.
        /// </summary>
        private FileModelDto MapFileToDto(Entities.FileModel file)
        {
            return new FileModelDto
            {
                Id = file.Id,
                Name = file.Name,
                Description = file.Description,
                Url = file.Url,
                Type = file.Type,
                Size = file.Size
            };
        }

        #endregion

        #region ready file
         /// <summary>
         /// Passes one multipart file to UserService.ProcessFileAsync with the string
         /// "UserCustomizationMockup" and returns that call's result unchanged.
         /// </summary>
         [HttpPost("upload-files")]
        [Consumes("multipart/form-data")]
        public async Task<IActionResult> UploadFile([FromQuery] IFormFile? file)
        {
            // A null or zero-length file gives 400 before any processing, and a null result from
            // processing gives 500.
            if (file == null || file.Length == 0)
                return BadRequest("File is required");

            // There is no try block here, so an exception from processing is left to the framework
            // pipeline instead of becoming this action's 500 text.
            var result = await _userService.ProcessFileAsync(file, "UserCustomizationMockup");
            if (result == null)
                return StatusCode(500, "File upload failed");

            return Ok(result);
        }

        #endregion
    }
}
