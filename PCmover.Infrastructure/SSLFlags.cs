using System;

namespace PCmover.Infrastructure
{
    /// <summary>
    /// How the engine secures network transfers (<c>Connection.Network.Settings.SSLFlags</c>).
    /// </summary>
    [Flags]
    public enum SSLFlags
    {
        USE_SSL = 0x1,
        DISALLOW_ELRETRA_CA = 0x2,
        REQUIRE_CUSTOM_CA = 0x4,

        /// <summary> The customer's CA certificate was imported into the policy. </summary>
        SSLImportUserCertificate = 0x8,

        /// <summary> The client must present a certificate of the customer's CA, which the policy must then hold. </summary>
        SSLFlagMarkCACertFromClientRequired = 0x10
    }
}
