/*
 * The data of a device id report: the device id, the email and the product slug. Each defaults to
 * empty.
 */
namespace Calredex.Common.Contracts
{
    public class DeviceIdReportRequest
    {
        public string DeviceId { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string ProductSlug { get; set; } = string.Empty;
    }
}
