namespace zenneDex.Constants { }
namespace zenneDex.DTOs.Response { }
