using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// What the AWS and Google Cloud Storage clients share once signed in: the "folders" of a
    /// bucket under a prefix, the credentials for the transfer code, and sign-out.
    /// </summary>
    public interface ICloudStorageCommon : IDisposable
    {
        string RefreshToken { get; }

        string UserEmail { get; }

        /// <summary> The first path segment of each object under prefix, each once. </summary>
        Task<List<string>> FindObjectsAsync(string bucket, string prefix, CancellationToken ct);

        Task<bool> DeleteObjectsAsync(string bucket, string prefix, CancellationToken ct);

        /// <summary> The provider's own credentials object, refreshed when due. </summary>
        Task<object> GetCredentialsAsync(CancellationToken ct);

        Task LogoutAsync(string finalLogoutUrl, CancellationToken ct);
    }
}
