using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Elretra.Pcmover.CloudInterfaces;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Elretra.Tests.Cloud
{
    /// <summary>
    /// GCSInterface against a loopback server that plays Google's token endpoint (the token_uri of
    /// the service-account JSON) and Cloud Storage (through STORAGE_EMULATOR_HOST).
    /// </summary>
    [Collection(EnvironmentScope.Collection)]
    public class GCSInterfaceTests
    {
        /// <summary> The token endpoint, two pages of objects and the delete of an object. </summary>
        private static string Google(LoopbackRequest request, HttpListenerResponse response)
        {
            response.ContentType = "application/json";
            if (request.Path == "/token")
            {
                return "{\"access_token\":\"sa-token\",\"token_type\":\"Bearer\",\"expires_in\":3600}";
            }
            if (!(request.Headers["Authorization"] ?? string.Empty).StartsWith("Bearer "))
            {
                response.StatusCode = 401;
                return "{}";
            }
            if (request.Method == "DELETE")
            {
                response.StatusCode = 204;
                return null;
            }
            return request.Query["pageToken"] == null
                ? "{\"items\":[{\"name\":\"vans/pc1/a.van\"},{\"name\":\"vans/pc2/b.van\"}],\"nextPageToken\":\"page2\"}"
                : "{\"items\":[{\"name\":\"vans/pc2/c.van\"},{\"name\":\"vans/pc3/d.van\"}]}";
        }

        /// <summary> A service-account JSON with a new key, whose token_uri is the server's. </summary>
        private static string ServiceAccount(LoopbackServer server)
        {
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                var p = rsa.ExportParameters(true);
                var key = Der(0x30, Der(0x02, new byte[1]), Integer(p.Modulus), Integer(p.Exponent), Integer(p.D), Integer(p.P), Integer(p.Q), Integer(p.DP), Integer(p.DQ), Integer(p.InverseQ));
                var rsaEncryption = Der(0x30, Der(0x06, new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 }), Der(0x05));
                var pkcs8 = Der(0x30, Der(0x02, new byte[1]), rsaEncryption, Der(0x04, key));
                return new JObject
                {
                    ["type"] = "service_account",
                    ["client_email"] = "tests@project.iam.gserviceaccount.com",
                    ["private_key_id"] = "key1",
                    ["private_key"] = "-----BEGIN PRIVATE KEY-----\n" + Convert.ToBase64String(pkcs8) + "\n-----END PRIVATE KEY-----\n",
                    ["token_uri"] = server.Url + "token"
                }.ToString();
            }
        }

        private static byte[] Integer(byte[] value) => Der(0x02, value[0] < 0x80 ? value : new byte[1].Concat(value).ToArray());

        /// <summary> One DER element: tag, length, the parts one after another. </summary>
        private static byte[] Der(byte tag, params byte[][] parts)
        {
            var content = parts.SelectMany(part => part).ToArray();
            var length = content.Length < 0x80 ? new[] { (byte)content.Length }
                : content.Length < 0x100 ? new byte[] { 0x81, (byte)content.Length }
                : new byte[] { 0x82, (byte)(content.Length >> 8), (byte)content.Length };
            return new[] { tag }.Concat(length).Concat(content).ToArray();
        }

        [Fact]
        public async Task FindObjectsWithAServiceAccountListsEveryPage()
        {
            using (var server = new LoopbackServer(Google))
            using (new EnvironmentScope("STORAGE_EMULATOR_HOST", server.Url.Substring("http://".Length)))
            using (var gcs = new GCSInterface())
            {
                gcs.SetCredentialsFromServiceAccount(ServiceAccount(server));
                Assert.Equal("tests@project.iam.gserviceaccount.com", gcs.UserEmail);

                var folders = await gcs.FindObjectsAsync("bucket", "vans/", CancellationToken.None);

                Assert.Equal(new[] { "pc1", "pc2", "pc3" }, folders);
                var token = server.Requests.First();
                Assert.Equal("/token", token.Path);
                Assert.Contains("grant-type%3Ajwt-bearer", token.Body);
                Assert.All(server.Requests.Skip(1), r => Assert.StartsWith("/storage/v1/b/bucket/o?", r.Path));
                Assert.All(server.Requests.Skip(1), r => Assert.Equal("Bearer sa-token", r.Headers["Authorization"]));
            }
        }

        [Fact]
        public async Task DefaultCredentialsDeleteTheObjectNamedByThePrefixUntilLogout()
        {
            var file = Path.GetTempFileName();
            using (var server = new LoopbackServer(Google))
            using (new EnvironmentScope("STORAGE_EMULATOR_HOST", server.Url, "GOOGLE_APPLICATION_CREDENTIALS", file))
            using (var gcs = new GCSInterface())
            {
                File.WriteAllText(file, ServiceAccount(server));

                await gcs.UseDefaultCredentialsAsync(CancellationToken.None);
                Assert.True(await gcs.DeleteObjectsAsync("bucket", "vans/pc1", CancellationToken.None));

                Assert.Equal("/storage/v1/b/bucket/o/vans%2Fpc1", server.Requests.Last().Path);
                Assert.NotNull(await gcs.GetCredentialsAsync(CancellationToken.None));
                await gcs.LogoutAsync(null, CancellationToken.None);
                Assert.Null(await gcs.GetCredentialsAsync(CancellationToken.None));
            }
            File.Delete(file);
        }
    }
}
