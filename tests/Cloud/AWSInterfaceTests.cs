using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Amazon.Runtime;
using Elretra.Pcmover.CloudInterfaces;
using Elretra.Pcmover.Contracts;
using Xunit;

namespace Elretra.Tests.Cloud
{
    /// <summary>
    /// AWSInterface against a loopback server that plays S3 (one bucket) and Cognito Identity;
    /// the SDK's own endpoint settings, AWS_ENDPOINT_URL_S3 and AWS_ENDPOINT_URL_COGNITO_IDENTITY,
    /// point the clients at it.
    /// </summary>
    [Collection(EnvironmentScope.Collection)]
    public class AWSInterfaceTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with these four keys.
        /// The S3 handler removes deleted keys from this list, and the tests assert on what is
        /// left.
        /// </summary>
        private readonly List<string> _keys = new List<string> { "vans/pc1/a.van", "vans/pc1/sub/b.van", "vans/pc10/c.van", "vans/pc2/d.van" };

        /// <summary> ListObjectsV2 and DeleteObjects on the keys; S3 refuses a delete of no keys. </summary>
        private string S3(LoopbackRequest request, HttpListenerResponse response)
        {
            response.ContentType = "application/xml";
            // Any other method is taken as the DeleteObjects POST.
            if (request.Method == "GET")
            {
                var listed = _keys.Where(k => k.StartsWith(request.Query["prefix"] ?? string.Empty)).ToList();
                // IsTruncated is false, so one list request always covers the whole bucket.
                return "<ListBucketResult xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"><Name>bucket</Name><IsTruncated>false</IsTruncated>" +
                       $"<KeyCount>{listed.Count}</KeyCount>" + string.Concat(listed.Select(k => $"<Contents><Key>{k}</Key><Size>1</Size></Contents>")) + "</ListBucketResult>";
            }
            var deleted = XDocument.Parse(request.Body).Descendants().Where(e => e.Name.LocalName == "Key").Select(e => e.Value).ToList();
            if (deleted.Count == 0)
            {
                response.StatusCode = 400;
                return "<Error><Code>MalformedXML</Code><Message>The XML you provided was not well-formed</Message></Error>";
            }
            _keys.RemoveAll(deleted.Contains);
            return "<DeleteResult xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\"></DeleteResult>";
        }

        [Fact]
        public async Task FindObjectsWithAnAccessKeyListsTheFirstSegmentsUnderThePrefix()
        {
            // The endpoint variable is process-wide, and the test collection keeps tests that set
            // variables from running in parallel.
            using (var server = new LoopbackServer(S3))
            using (new EnvironmentScope("AWS_ENDPOINT_URL_S3", server.Url))
            using (var aws = new AWSInterface { Region = "us-east-1" })
            {
                aws.SetCredentialsFromAccessKey("AKIDTEST", "secret");

                var folders = await aws.FindObjectsAsync("bucket", "vans/", CancellationToken.None);

                // Two keys lie under vans/pc1/, yet pc1 appears once, and the deeper vans/pc1/sub/
                // gives no entry of its own.
                Assert.Equal(new[] { "pc1", "pc10", "pc2" }, folders);
                var list = server.Requests.Single();
                // The bucket is in the path, so path-style addressing is expected against the
                // loopback host.
                Assert.StartsWith("/bucket", list.Path);
                // A SigV4 Authorization header scoped to the given access key.
                Assert.Contains("Credential=AKIDTEST/", list.Headers["Authorization"]);
            }
        }

        [Fact]
        public async Task DeleteObjectsDeletesEveryObjectUnderTheFolderOnly()
        {
            using (var server = new LoopbackServer(S3))
            using (new EnvironmentScope("AWS_ENDPOINT_URL_S3", server.Url))
            using (var aws = new AWSInterface { Region = "us-east-1" })
            {
                aws.SetCredentialsFromAccessKey("AKIDTEST", "secret");

                Assert.True(await aws.DeleteObjectsAsync("bucket", "vans/pc1", CancellationToken.None));

                // vans/pc10/c.van survives, so the folder vans/pc1 is not matched as a bare prefix
                // of pc10.
                Assert.Equal(new[] { "vans/pc10/c.van", "vans/pc2/d.van" }, _keys);
            }
        }

        [Fact]
        public async Task DeletingAnEmptyFolderSucceedsWithoutADeleteRequest()
        {
            using (var server = new LoopbackServer(S3))
            using (new EnvironmentScope("AWS_ENDPOINT_URL_S3", server.Url))
            using (var aws = new AWSInterface { Region = "us-east-1" })
            {
                aws.SetCredentialsFromAccessKey("AKIDTEST", "secret");

                // Nothing lies under vans/pc3/, and the handler answers an empty delete with 400,
                // so true here needs the delete to be skipped.
                Assert.True(await aws.DeleteObjectsAsync("bucket", "vans/pc3/", CancellationToken.None));

                Assert.Equal("GET", server.Requests.Single().Method);
                Assert.Equal(4, _keys.Count);
            }
        }

        [Fact]
        public async Task ABucketOfAnotherRegionGivesTheRegionToUse()
        {
            using (var server = new LoopbackServer((request, response) =>
            {
                // S3 answers for a bucket of another region with 301 and the x-amz-bucket-region
                // header. The test requires both regions in the message.
                response.StatusCode = 301;
                response.AddHeader("x-amz-bucket-region", "eu-west-1");
                return "<Error><Code>PermanentRedirect</Code><Message>The bucket you are attempting to access must be addressed using the specified endpoint.</Message></Error>";
            }))
            using (new EnvironmentScope("AWS_ENDPOINT_URL_S3", server.Url))
            using (var aws = new AWSInterface { Region = "us-east-1" })
            {
                // Unsigned: no access key, no Authorization header.
                aws.UseDefaultCredentials(CancellationToken.None);

                var e = await Assert.ThrowsAsync<Exception>(() => aws.FindObjectsAsync("bucket", "vans/", CancellationToken.None));

                Assert.Equal("Invalid bucket region (us-east-1), use eu-west-1", e.Message);
                // The request count is left open, and only the first request must carry no
                // Authorization header.
                Assert.Null(server.Requests.First().Headers["Authorization"]);
            }
        }

        /// <summary> A signed-in Google user whose token is due for refresh at every use. </summary>
        private class GoogleUser : IGCSInterface
        {
            public int Refreshes { get; private set; }

            public bool LoggedOut { get; private set; }

            public string IdToken => "google-id-token";

            /// <summary>
            /// 300 seconds. The test requires only that at least one refresh happens.
            /// </summary>
            public long ExpiresIn => 300;

            public string RefreshToken => "google-refresh-token";

            public string UserEmail => null;

            public string Name => null;

            public string RequiredGroup { get; set; }

            public Task RefreshTokensAsync(CancellationToken ct)
            {
                Refreshes++;
                return Task.CompletedTask;
            }

            public Task LogoutAsync(string finalLogoutUrl, CancellationToken ct)
            {
                LoggedOut = true;
                return Task.CompletedTask;
            }

            /// <summary>
            /// Members the test should never reach throw, so a stray call fails it.
            /// </summary>
            public Task DoOAuth2AuthenticationAsync(string clientSecretJSON, string userNameHint, bool requestStorageScope, CancellationToken ct) => throw new NotSupportedException();

            public void SetCredentialsFromServiceAccount(string serviceAccountJSON) => throw new NotSupportedException();

            public Task UseDefaultCredentialsAsync(CancellationToken ct) => throw new NotSupportedException();

            public Task<List<string>> FindObjectsAsync(string bucket, string prefix, CancellationToken ct) => throw new NotSupportedException();

            public Task<bool> DeleteObjectsAsync(string bucket, string prefix, CancellationToken ct) => throw new NotSupportedException();

            public Task<object> GetCredentialsAsync(CancellationToken ct) => throw new NotSupportedException();

            public void Dispose()
            {
            }
        }

        [Fact]
        public async Task GoogleSignInGetsCognitoKeysAndLogoutDropsThem()
        {
            using (var server = new LoopbackServer((request, response) =>
            {
                response.ContentType = "application/x-amz-json-1.1";
                // Keys that expire an hour ahead count as valid throughout the test.
                var expiration = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds();
                // GetId returns the identity, and any other target gets a
                // GetCredentialsForIdentity answer with temporary keys.
                return request.Headers["X-Amz-Target"] == "AWSCognitoIdentityService.GetId"
                    ? "{\"IdentityId\":\"us-east-1:identity\"}"
                    : "{\"IdentityId\":\"us-east-1:identity\",\"Credentials\":{\"AccessKeyId\":\"ASIAFEDERATED\",\"SecretKey\":\"s\",\"SessionToken\":\"t\",\"Expiration\":" + expiration + "}}";
            }))
            using (new EnvironmentScope("AWS_ENDPOINT_URL_COGNITO_IDENTITY", server.Url))
            using (var aws = new AWSInterface { Region = "us-east-1", IdentityPoolId = "us-east-1:pool" })
            {
                var google = new GoogleUser();

                await aws.SetGCSInterfaceAsync(google, CancellationToken.None);

                var credentials = (AWSCredentials)await aws.GetCredentialsAsync(CancellationToken.None);
                Assert.Equal("ASIAFEDERATED", credentials.GetCredentials().AccessKey);
                // The Google ID token goes under the accounts.google.com login provider.
                Assert.Contains("\"Logins\":{\"accounts.google.com\":\"google-id-token\"}", server.Requests.First().Body);
                Assert.True(google.Refreshes > 0);

                // The Google refresh is still due, but no Cognito keys outlive the logout.
                await aws.LogoutAsync(null, CancellationToken.None);
                Assert.True(google.LoggedOut);
                Assert.IsType<AnonymousAWSCredentials>(await aws.GetCredentialsAsync(CancellationToken.None));
            }
        }
    }
}
