/*
 * Request body for recording a failed extraction: Url must be non-empty to pass validation, while
 * Payload is optional.
 */
using System.ComponentModel.DataAnnotations;

namespace Calredex.Downloader.Library.ViewModels.CacheApi
{
    public class FailedExtractionAddViewModel
    {
        [Required]
        public string Url { get; set; } = string.Empty;
        public string Payload { get; set; } = string.Empty;
    
    }
}
