/*
 * Contract for a user's step-by-step product customization identified by a Guid. Callers can
 * create one with initial steps, save further steps, complete it, update or delete it, and look
 * customizations up by id, by user, by user and product, or across all completed ones.
 */
using zenneDex.Entities;
using zenneDex.Requests;

namespace zenneDex.Interfaces
{
    public interface IUserCustomizationService
    {
        /// <summary>
        /// A customization is created from a user id and a product id, but every later save,
        /// completion, update or deletion addresses it only by its Guid.
        /// </summary>
        Task<UserCustomization> CreateAndSaveStepsAsync(long userId, long productId, IEnumerable<SaveCustomizationStepRequest> steps);
        Task<UserCustomization> SaveStepAsync(Guid customizationId, SaveCustomizationStepRequest request);
        Task<UserCustomization> CompleteCustomizationAsync(Guid customizationId);
        Task<UserCustomization> GetUserCustomizationByIdAsync(Guid customizationId);
        Task<IEnumerable<UserCustomization>> GetUserCustomizationsByUserIdAsync(long userId);
        Task<IEnumerable<UserCustomization>> GetUserCustomizationsByProductAsync(long userId, long productId);
        Task<IEnumerable<UserCustomization>> GetAllCompletedCustomizationsAsync();
        Task<UserCustomization> UpdateCustomizationAsync(Guid customizationId, UpdateCustomizationRequest request);
        Task DeleteCustomizationAsync(Guid customizationId);
        Task<UserCustomization> GetLastInProgressCustomizationByUserAsync(long userId, long productId);
    }
}
