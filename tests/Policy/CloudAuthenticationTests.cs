/*
 * Runs CloudAuthentication against a LoopbackServer that answers like S3. An EnvironmentScope
 * points the S3 endpoint variable at that server for the length of each test. Both tests build the
 * same access-key policy through AccessKeyPolicy. In the first, the server returns an empty bucket
 * listing, and the test checks the single request's path, prefix and signing credential. In the
 * second, the server returns a 403 error document, and the test checks the failure message.
 */
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Elretra.Tests.Cloud;
using PCmover.Infrastructure;
using PCmover.Tools;
using Xunit;

namespace Elretra.Tests.Policy
{
    /// <summary>
    /// The connection tab's cloud test: CloudAuthentication signs in with the policy's settings and
    /// lists its bucket, here on a loopback server that plays S3.
    /// </summary>
    [Collection(EnvironmentScope.Collection)]
    public class CloudAuthenticationTests
    {
        private static DefaultPolicy AccessKeyPolicy()
        {
            var policy = new DefaultPolicy(DefaultPolicy.DefaultType.Normal);
            var file = policy.enginePolicy.Connection.File;
            file.Settings.CloudBased = "AWS";
            file.AWSSettings.Region = "us-east-1";
            file.AWSSettings.Bucket = "bucket";
            // KeyPrefix is what the success test expects back as the listing's prefix query
            // parameter.
            file.AWSSettings.KeyPrefix = "vans/";
            file.AWSSettings.Authentication = "AccessKey";
            file.AWSSettings.AccessKey = "AKIDTEST";
            // The secret is stored as Encryptor output under the Secret's own fips flag, as a
            // policy holds it, not as plain text.
            file.AWSSettings.Secret.Value = Encryptor.Encrypt("secret", file.AWSSettings.Secret.fips);
            return policy;
        }

        [Fact]
        public async Task AnAccessKeyPolicyListsItsBucketWithTheDecryptedSecret()
        {
            using (var server = new LoopbackServer((request, response) =>
            {
                response.ContentType = "application/xml";
                // A minimal ListBucketResult with no keys and IsTruncated false; the test expects
                // exactly one request to be made.
                return "<ListBucketResult xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"><Name>bucket</Name><IsTruncated>false</IsTruncated><KeyCount>0</KeyCount></ListBucketResult>";
            }))
            using (new EnvironmentScope("AWS_ENDPOINT_URL_S3", server.Url))
            {
                var authentication = new CloudAuthentication(AccessKeyPolicy());

                Assert.True(await authentication.Authenticate(CancellationToken.None));

                // Success leaves Message empty, not null or a status text.
                Assert.Equal(string.Empty, authentication.Message);
                // Single fails if Authenticate made no request or more than one, such as a retry
                // or a request for a second page.
                var list = server.Requests.Single();
                Assert.StartsWith("/bucket", list.Path);
                Assert.Equal("vans/", list.Query["prefix"]);
                // Only the access key id in the Signature Version 4 Authorization header is
                // checked; this server does not verify the signature itself.
                Assert.Contains("Credential=AKIDTEST/", list.Headers["Authorization"]);
            }
        }

        [Fact]
        public async Task ARefusedListingFailsWithTheStoragesMessage()
        {
            using (var server = new LoopbackServer((request, response) =>
            {
                // A 403 with an S3-style error document; the test expects that document's Message
                // text to appear in authentication.Message.
                response.StatusCode = (int)HttpStatusCode.Forbidden;
                response.ContentType = "application/xml";
                return "<Error><Code>AccessDenied</Code><Message>Access Denied</Message></Error>";
            }))
            using (new EnvironmentScope("AWS_ENDPOINT_URL_S3", server.Url))
            {
                var authentication = new CloudAuthentication(AccessKeyPolicy());

                Assert.False(await authentication.Authenticate(CancellationToken.None));

                Assert.Contains("Access Denied", authentication.Message);
            }
        }
    }
}
