/*
 * Carries a device token and platform name, both starting as empty strings.
 */
namespace Firebrigade.Contracts.RequestModels;

public class RegisterDeviceRequest
{
    public string Token    { get; set; } = string.Empty;
    public string Platform { get; set; } = string.Empty;
}
