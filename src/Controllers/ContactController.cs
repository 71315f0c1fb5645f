/*
 * Exposes the contact settings to admin and sub-admin users over HTTP. It reads and updates the
 * contact info, and it adds or removes email recipients. Each action passes its input to
 * ContactService and wraps the settings the service returns in a response object, so any checks on
 * the input happen inside the service.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using zenneDex.Services;
using zenneDex.Requests;
using zenneDex.Responses;

namespace zenneDex.Controllers
{
    [ApiController]
    [Route("api/v1/cms/contact")]
    [Authorize(Roles = "ADMIN,SUB_ADMIN")]
    public class ContactController : ControllerBase
    {
        private readonly ContactService _contactService;

        public ContactController(ContactService contactService)
        {
            _contactService = contactService;
        }

        [HttpGet]
        public async Task<ActionResult<ContactInfoResponse>> GetContactInfo()
        {
            var settings = await _contactService.GetOrInitializeContactSettingsAsync();
            return Ok(ContactInfoResponse.FromEntity(settings));
        }

        [HttpPut]
        public async Task<ActionResult<ContactInfoResponse>> UpdateContactInfo([FromBody] UpdateContactInfoRequest request)
        {
            var updatedSettings = await _contactService.UpdateContactInfoAsync(request);
            return Ok(ContactInfoResponse.FromEntity(updatedSettings));
        }

        [HttpPost("email-recipients")]
        public async Task<ActionResult<EmailRecipientsResponse>> AddEmailRecipient([FromBody] AddEmailRecipientRequest request)
        {
            // Both recipient endpoints return only the recipient list from the updated settings,
            // not the full contact info.
            var settings = await _contactService.AddEmailRecipientAsync(request.Email);
            return Ok(new EmailRecipientsResponse(settings.EmailRecipients));
        }

        [HttpDelete("email-recipients")]
        public async Task<ActionResult<EmailRecipientsResponse>> RemoveEmailRecipient([FromBody] RemoveEmailRecipientRequest request)
        {
            // The email to remove is read from the request body, so a client must send a body with
            // this DELETE request.
            var settings = await _contactService.RemoveEmailRecipientAsync(request.Email);
            return Ok(new EmailRecipientsResponse(settings.EmailRecipients));
        }
    }
}
