/*
 * uint-backed enums for credential persistence scopes and credential types; MAXIMUM_EX stands
 * apart at 1007.
 */
namespace DentalConfig.Crypto {
    internal enum CRED_PERSIST : uint {
        SESSION=1,
        LOCAL_MACHINE=2,
        ENTERPRISE=3
    }

    internal enum CRED_TYPE : uint {
        GENERIC=1,
        DOMAIN_PASSWORD=2,
        DOMAIN_CERTIFICATE=3,
        DOMAIN_VISIBLE_PASSWORD=4,
        GENERIC_CERTIFICATE=5,
        DOMAIN_EXTENDED=6,
        MAXIMUM=7,
        MAXIMUM_EX=1007
    }
}
