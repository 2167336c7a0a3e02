/*
 * Holds embedded public-key certificate strings for signature checks and returns the one that
 * matches a requested file type. Each verbatim literal keeps its line breaks and indentation
 * inside the value, so consumers receive base64 text that contains whitespace. VerifyWithKey
 * builds a fresh list on every call. It adds one key for a manifest or legacy plugin request and
 * none for anything else.
 */
using System.Collections.Generic;

namespace utilities
{
    /// <summary>
    /// The class is static and holds only constants, so nothing has to be created or initialized
    /// before a lookup.
    /// </summary>
    public static class ProductionPublicKeys
    {
		// Legacy publickey used to verify old plugin content file - sosreport.cab
        private const string LEGACY_PLUGIN_PUBLIC_KEY = @"MIIDwzCCAqugAwIBAgIJAOkemFuTvTeCMA0GCSqGSIb3DQEBCwUAMHgxCzAJBgNV
        BAYTAlVTMQ8wDQYDVQQIDAZBVVNUSU4xDzANBgNVBAcMBkFVU1RJTjENMAsGA1UE
        CgwERGVsbDENMAsGA1UECwwEZGVsbDEMMAoGA1UEAwwDU09TMRswGQYJKoZIhvcN
        AQkBFgxzb3NAZGVsbC5jb20wHhcNMTUwNDE1MDIzNjA0WhcNMjUwNDEyMDIzNjA0
        WjB4MQswCQYDVQQGEwJVUzEPMA0GA1UECAwGQVVTVElOMQ8wDQYDVQQHDAZBVVNU
        SU4xDTALBgNVBAoMBERlbGwxDTALBgNVBAsMBGRlbGwxDDAKBgNVBAMMA1NPUzEb
        MBkGCSqGSIb3DQEJARYMc29zQGRlbGwuY29tMIIBIjANBgkqhkiG9w0BAQEFAAOC
        AQ8AMIIBCgKCAQEA5VCOc2xwS4kr3q+bkPuYXvJ3V2kzU/W+sOYqHbg21yvM/HHg
        hoALj7OvaFWSXVBtNuL4Pnu0k2XxbcqWGgltusRP3EdiRWHUPqMbplsEaeQ7DwMS
        /Z7i0ee6e3WaxJxPJqIPic0cmnnUhpplk0074nxSDJY72jzNLu5BrxUX1AaNtfn+
        KMlrtxwqTeO+j4u7oeEmvV93YzIBlOcApc/tfXiFqpIyXPZFBoUXj2X35cAsV02f
        2ZBUO50GOeYEELovfHV0hs1lwHb2osRV/dsTMndz6IEl6IwSq7rhMvk6eOlL1A+5
        3vY2L845g2uGR75fys6i4FaHc0ANTRRzWinWRQIDAQABo1AwTjAdBgNVHQ4EFgQU
        C7Qy/eOWsJkD18Ob0mdriVrX5NQwHwYDVR0jBBgwFoAUC7Qy/eOWsJkD18Ob0mdr
        iVrX5NQwDAYDVR0TBAUwAwEB/zANBgkqhkiG9w0BAQsFAAOCAQEAYKfBbM5H7H7p
        7TsluDgAzI+wR2LdH0+h/Jdy8Bp7EEkAOzbabynZTRcyAbo0XHiCtv9m3+a95Kva
        g6CpXZU9DEPL7sREuZHm38ai9s66r8PX7AVRu6g8STdT8ZwUuWN1aPbUxbEt0jk6
        RYYYlhjxr7bAX/HI2anIu/zGHTcLZRr6TBgG7QheKsnqU5Q62Ai3fR0u+VyISYiX
        At9rgLYgDhWwkjPTuEuFYmh/knqshzpN1HXDDR3dYRvfK4oXMd0lsEkLCxkRq0gE
        pPPdqXeoElgwa/S2hfXDO6FZF3f9XCe2bF8/wfVQt5bG1Vzyzbf4IuZ62oPaxmBA
        9DYdy8Nzgg==";

        // This is the cloudsos release that is used for
        // verifying supports manifest and support content builds
        private const string PRODUCTION_CLOUDSOS_RELEASE_PUBLICKEY = @"MIIDVTCCAj2gAwIBAgIJAOf/6X4PJU4iMA0GCSqGSIb3DQEBBQUAMEExCzAJBgNV
        BAYTAlVTMQ4wDAYDVQQIDAVUZXhhczEPMA0GA1UEBwwGQXVzdGluMREwDwYDVQQK
        DAhEZWxsIEluYzAeFw0xNzAzMTUwNTE1MjVaFw0yNzAzMTMwNTE1MjVaMEExCzAJ
        BgNVBAYTAlVTMQ4wDAYDVQQIDAVUZXhhczEPMA0GA1UEBwwGQXVzdGluMREwDwYD
        VQQKDAhEZWxsIEluYzCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBALHC
        wA602puaQh0AUX4wzCm8IThCMVGf80EQf83aW/fb6buyfNh5oEh/L/mtXclvpI7k
        LSRSWrgpblQAXoLiPrVP6mqdgYJc4cu9BHkpQLwjW6Ryk9hfwu0MfSnJKkVxN9S1
        NV8Q5Gly5/xVvkh2a4cgBUFIRjOg/w0NfAOJqixxpKmMdBDK1tLRHuSZNhDXzmHg
        nhez2e+B+B1oIoBX09PyBImm7Qbv/5MNfE7yzS5aXWgYWtS7cs7fWFZNl2Hil26t
        j9vK5e+xZ2PWHjMUWesiiiTGi2p7iyKcDwf3+lQgQo0aLMHbYJcMw6CpmpevsymY
        PP0hOcI1fH/vNpfLQH0CAwEAAaNQME4wHQYDVR0OBBYEFIzGD9SZmWxGSOVW8tmT
        vWUPHzC+MB8GA1UdIwQYMBaAFIzGD9SZmWxGSOVW8tmTvWUPHzC+MAwGA1UdEwQF
        MAMBAf8wDQYJKoZIhvcNAQEFBQADggEBAFHlRiyqoy3Raj9xXoLqI6d3FiqlKgHT
        RE/VqGDx/O61G1FUTgp5t3QguZ5DSi65BSD6UvxsnOBbTN74ILpL+jhL+wUvmtXq
        qupUUJ7S33BHUXgl0XI4Qg0QMq2CXyj0NtXJwZlCyf9h6NLnvYnJg3alm1JlayfE
        brJDPCpT33RfvgoR+aMNpNexXV9SfnZQ+P+i6KvWcRsWUm5TsLKKehab2860cCp8
        TymLVuqm1C6xwDRc97XMQSSqSHbxAPRYodHRgZSBj/d/EMiRSdtLzGQ42kAWf9l/
        FNsowIU8OfydD95Iwg7EpeopTYNbvqv8k902NEKzPlF3T0idfck/Y50=";

        /*!<
           * \brief Verify with current production key for manifest files and content file
           * \param - enum type representing what type of file to check
           */
        public static List<string> VerifyWithKey(VerifyForFiletype type)
        {
            // Because each call gets a new list, a caller may add to it or clear it without
            // affecting the constants or the results other callers hold.
            List<string> list = new List<string>();
            // There is no default branch. Any type without a case here gets an empty list, so
            // callers must treat an empty list as meaning no key exists for that type, rather than
            // expecting an element.
            switch (type)
            {
                // Manifest requests are checked against the release key, which covers the support
                // manifest and support content builds.
                case VerifyForFiletype.Manifest:
                    list.Add(PRODUCTION_CLOUDSOS_RELEASE_PUBLICKEY);
                    break;
                // Only a legacy plugin request receives the older key.
                case VerifyForFiletype.LegacyPluginPublickey:
                    list.Add(LEGACY_PLUGIN_PUBLIC_KEY);
                    break;
            }

            // In every case shown, the list holds either zero entries or one entry, so callers
            // should check the count before reading the first element.
            return list;
        }
    }
}
