/*
 * Contract for generating new images or editing existing ones, with both returning the same
 * response type.
 */
namespace zenneDex.Interfaces
{
    using zenneDex.Requests;
    public interface IGeminiService
    {
        Task<ImageGenerationResponse> GenerateImageAsync(GeminiImageRequest request);
        Task<ImageGenerationResponse> EditImageAsync(GeminiEditRequest request);
    }
}
