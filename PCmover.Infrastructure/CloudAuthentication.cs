/*
 * Tests a policy's cloud storage settings by signing in with them and listing the configured
 * bucket. Authenticate picks the provider from the policy's file-based connection settings and
 * calls one of the two SignInAsync overloads to set credentials on a new provider interface. It
 * then lists objects under the key prefix, and any exception becomes a false result with its text
 * in Message. The AWS sign-in itself runs the Google sign-in when AWS is reached through a Google
 * identity. Stored secrets are decrypted with Encryptor.Decrypt as they are passed to an
 * interface.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Elretra.Pcmover.CloudInterfaces;
using Elretra.Pcmover.Contracts;
using PCmover.Tools;
using static PCmover.Infrastructure.EnginePolicy.ConnectionPolicy;

namespace PCmover.Infrastructure
{
    /// <summary>
    /// Tests a policy's cloud storage settings: signs in as the settings say and lists the configured
    /// bucket under its prefix.
    /// </summary>
    public class CloudAuthentication
    {
        /// <summary>
        /// Holds a reference to the policy, so Authenticate reads the settings as they are when it
        /// runs, not as they were at construction.
        /// </summary>
        private readonly DefaultPolicy _policy;

        public CloudAuthentication(DefaultPolicy policy)
        {
            _policy = policy;
        }

        /// <summary> Why the last test failed; empty after a success. </summary>
        public string Message { get; private set; } = string.Empty;

        /// <summary>
        /// True when the sign-in and the listing of the bucket succeed; false, with <see cref="Message"/>,
        /// when either fails or the storage is none of "AWS" and "GCS".
        /// </summary>
        public async Task<bool> Authenticate(CancellationToken ct)
        {
            var file = _policy.enginePolicy.Connection.File;
            // Cleared first so that a success leaves no message from an earlier failed test.
            Message = string.Empty;
            try
            {
                switch (file.Settings.CloudBased)
                {
                    case "AWS":
                        using (var aws = new AWSInterface())
                        {
                            await SignInAsync(aws, file, ct).ConfigureAwait(false);
                            // The listing's result is unused: only whether it throws matters. A
                            // null prefix is passed as an empty string.
                            await aws.FindObjectsAsync(file.AWSSettings.Bucket, file.AWSSettings.KeyPrefix ?? string.Empty, ct).ConfigureAwait(false);
                        }
                        return true;
                    case "GCS":
                        using (var gcs = new GCSInterface())
                        {
                            // Passing true lets the GCS settings' own Authentication value choose
                            // the sign-in method.
                            await SignInAsync(gcs, file.GCSSettings, true, ct).ConfigureAwait(false);
                            await gcs.FindObjectsAsync(file.GCSSettings.Bucket, file.GCSSettings.KeyPrefix ?? string.Empty, ct).ConfigureAwait(false);
                        }
                        return true;
                    default:
                        Message = $"The cloud storage '{file.Settings.CloudBased}' cannot be tested.";
                        return false;
                }
            }
            catch (Exception e)
            {
                // Every exception ends here, including cancellation through ct, so the caller gets
                // false instead of an exception.
                Message = e.Message;
                return false;
            }
        }

        private static async Task SignInAsync(AWSInterface aws, FilesBased file, CancellationToken ct)
        {
            var settings = file.AWSSettings;
            // Region and user pool are set only when given; otherwise the interface keeps the
            // value it already has.
            if (!string.IsNullOrEmpty(settings.Region)) aws.Region = settings.Region;
            aws.ClientId = settings.ClientId;
            aws.IdentityPoolId = settings.IdentityPoolId;
            if (!string.IsNullOrEmpty(settings.UserPoolId)) aws.UserPoolId = settings.UserPoolId;
            aws.Domain = settings.Domain;

            switch (settings.Authentication)
            {
                case "Cognito":
                    await aws.DoOAuth2AuthenticationAsync(settings.RedirectUrl, ct).ConfigureAwait(false);
                    break;
                case "Google":
                    // For a Google identity, the Google sign-in runs first with forStorage false,
                    // and then the signed-in interface is handed to the AWS interface.
                    var gcs = new GCSInterface();
                    await SignInAsync(gcs, file.GCSSettings, false, ct).ConfigureAwait(false);
                    await aws.SetGCSInterfaceAsync(gcs, ct).ConfigureAwait(false);
                    break;
                case "AccessKey":
                    // The stored secret is cipher text; it is decrypted together with its fips
                    // flag before the credentials are set.
                    aws.SetCredentialsFromAccessKey(settings.AccessKey, Encryptor.Decrypt(settings.Secret.Value, settings.Secret.fips));
                    break;
                default:
                    aws.UseDefaultCredentials(ct);
                    break;
            }
        }

        /// <summary> Signs in to Google; a Google user for AWS signs in as "OAuth2" does, without the storage scope. </summary>
        private static async Task SignInAsync(IGCSInterface gcs, FilesBased.GCSCloudSettings settings, bool forStorage, CancellationToken ct)
        {
            // With forStorage false, the OAuth2 sign-in runs whatever settings.Authentication
            // says. For example, "ServiceAccount" in an AWS-via-Google sign-in still takes this
            // branch.
            if (!forStorage || settings.Authentication == "OAuth2")
            {
                await gcs.DoOAuth2AuthenticationAsync(Encryptor.Decrypt(settings.ClientSecret.Value, settings.ClientSecret.fips), null, forStorage, ct).ConfigureAwait(false);
            }
            else if (settings.Authentication == "ServiceAccount")
            {
                gcs.SetCredentialsFromServiceAccount(Encryptor.Decrypt(settings.ServiceAccount.Value, settings.ServiceAccount.fips));
            }
            else
            {
                // Any other Authentication value, including null or empty, falls back to default
                // credentials.
                await gcs.UseDefaultCredentialsAsync(ct).ConfigureAwait(false);
            }
        }
    }
}
