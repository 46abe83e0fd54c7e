/*
 * Carries what a login call sends: device id and platform, the target API environment, the user id
 * and PIN.
 */
namespace DravaRo.Client.Models.Requests
{
    public class LoginRequestModel
    {
        public string DeviceId { get; set; }
        public ApiEnvironment Environtment { get; set; }
        public string UserId { get; set; }
        public string Pin { get; set; }
        public string DevicePlatform { get; set; }
    }
}
