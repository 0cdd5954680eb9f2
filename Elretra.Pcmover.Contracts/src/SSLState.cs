/*
 * Connection security state: zero is no connection, 2 and 3 are connected, and 4 to 10 are
 * certificate or clock problems.
 */
namespace Elretra.Pcmover.Contracts
{
  public enum SSLState
  {
    NoConnection,

    SSLInvalid = 1,

    ConnectedTrusted = 2,
    ConnectedUntrusted = 3,

    CertificateNotYetValid = 4,
    CertificateExpired = 5,
    CertificateNameInvalid = 6,
    CertificateInvalid = 7,
    CertificateRequired = 8,
    CertificateUntrusted = 9,
    TimeSkew = 10
  }
}
