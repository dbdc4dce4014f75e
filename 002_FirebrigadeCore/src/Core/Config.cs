/*
 * Holds compile-time constants shared by the core: the identity and API endpoints, the terms page
 * address and the minimum password length.
 */
namespace Firebrigade.Core
{
    class Config
    {
        const bool IS_DEBUG = false;
        public const string IDENTITY_URI = "https://identity.alarm-service.example/";
        public const string API_URI = "https://api.alarm-service.example/";

        public const int PASSWORD_MIN_LENGTH = 8;
        public const string TERMS_URI = "https://alarm-service.example/terms";



    }
}
