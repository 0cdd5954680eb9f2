using System.Threading;
using System.Threading.Tasks;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Google Cloud Storage signed in as a Google user (OAuth2), a service account or with the
    /// application default credentials; a signed-in user's tokens also serve AWS federation.
    /// </summary>
    public interface IGCSInterface : ICloudStorageCommon
    {
        string IdToken { get; }

        /// <summary> The token lifetime in seconds. </summary>
        long ExpiresIn { get; }

        string Name { get; }

        /// <summary> A group the user must belong to, or none. </summary>
        string RequiredGroup { get; set; }

        Task RefreshTokensAsync(CancellationToken ct);

        Task DoOAuth2AuthenticationAsync(string clientSecretJSON, string userNameHint, bool requestStorageScope, CancellationToken ct);

        void SetCredentialsFromServiceAccount(string serviceAccountJSON);

        Task UseDefaultCredentialsAsync(CancellationToken ct);
    }
}
