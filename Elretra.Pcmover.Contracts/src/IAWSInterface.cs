using System.Threading;
using System.Threading.Tasks;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// S3 storage signed in through the Cognito hosted UI, a Google identity, an access key or
    /// anonymously.
    /// </summary>
    public interface IAWSInterface : ICloudStorageCommon
    {
        /// <summary> The bucket's region system name, for example "us-east-1". </summary>
        string Region { set; }

        string IdentityPoolId { get; set; }

        string ClientId { get; set; }

        string UserPoolId { get; set; }

        string UserPoolRegion { get; set; }

        string ProviderName { get; }

        /// <summary> The Cognito hosted UI domain prefix. </summary>
        string Domain { get; set; }

        Task DoOAuth2AuthenticationAsync(string redirectUrl, CancellationToken ct);

        /// <summary> Signs in with the identity of a signed-in Google user. </summary>
        Task SetGCSInterfaceAsync(IGCSInterface gcs, CancellationToken ct);

        void SetCredentialsFromAccessKey(string key, string secret);

        /// <summary> Drops the credentials: later calls are unsigned. </summary>
        void UseDefaultCredentials(CancellationToken ct);
    }
}
