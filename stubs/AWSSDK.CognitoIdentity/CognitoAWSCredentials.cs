// Stand-in for AWSSDK.CognitoIdentity (Amazon Cognito Identity), which no registry serves: only the
// members the cloud interfaces call. It makes the service's own two calls, GetId and
// GetCredentialsForIdentity, over HTTP.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Amazon.CognitoIdentity.Model;
using Amazon.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.CognitoIdentity
{
    /// <summary>
    /// Temporary AWS keys for an identity pool, given the logins (provider name, id token) added:
    /// the identity id is fetched once (GetId), the keys whenever they expire or a login changes
    /// (GetCredentialsForIdentity). Both calls are unsigned; the endpoint is the SDK's own, so
    /// AWS_ENDPOINT_URL_COGNITO_IDENTITY or AWS_ENDPOINT_URL move it.
    /// </summary>
    public class CognitoAWSCredentials : RefreshingAWSCredentials
    {
        private readonly string _identityPoolId;
        private readonly IdentityConfig _config;
        private readonly Dictionary<string, string> _logins = new Dictionary<string, string>();
        private string _identityId;

        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
            _identityPoolId = identityPoolId;
            _config = new IdentityConfig { RegionEndpoint = region };
        }

        /// <summary> Adds or replaces the id token of a provider; the next fetch gets new keys. </summary>
        public void AddLogin(string providerName, string token)
        {
            lock (_logins)
            {
                _logins[providerName] = token;
            }
            ClearCredentials();
        }

        protected override CredentialsRefreshState GenerateNewCredentials()
        {
            return GenerateNewCredentialsAsync().GetAwaiter().GetResult();
        }

        protected override async Task<CredentialsRefreshState> GenerateNewCredentialsAsync()
        {
            JObject logins;
            lock (_logins)
            {
                logins = JObject.FromObject(_logins);
            }
            if (_identityId == null)
            {
                var id = await CallAsync("GetId", new JObject { ["IdentityPoolId"] = _identityPoolId, ["Logins"] = logins }).ConfigureAwait(false);
                _identityId = (string)id["IdentityId"];
            }
            var reply = await CallAsync("GetCredentialsForIdentity", new JObject { ["IdentityId"] = _identityId, ["Logins"] = logins }).ConfigureAwait(false);
            var keys = reply["Credentials"];
            var expiration = DateTimeOffset.FromUnixTimeMilliseconds((long)((double)keys["Expiration"] * 1000)).UtcDateTime;
            return new CredentialsRefreshState(new ImmutableCredentials((string)keys["AccessKeyId"], (string)keys["SecretKey"], (string)keys["SessionToken"]), expiration);
        }

        /// <summary> One call of the service's JSON protocol; an error reply becomes its exception. </summary>
        private async Task<JObject> CallAsync(string operation, JObject body)
        {
            using (var client = new HttpClient())
            {
                var content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/x-amz-json-1.1");
                var request = new HttpRequestMessage(HttpMethod.Post, _config.DetermineServiceURL()) { Content = content };
                request.Headers.Add("X-Amz-Target", "AWSCognitoIdentityService." + operation);
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var reply = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                    if (!response.IsSuccessStatusCode)
                    {
                        var type = (string)reply["__type"] ?? response.StatusCode.ToString();
                        type = type.Substring(type.LastIndexOf('#') + 1);
                        var message = (string)(reply["message"] ?? reply["Message"]) ?? type;
                        if (type == "NotAuthorizedException")
                        {
                            throw new NotAuthorizedException(message);
                        }
                        throw new AmazonServiceException(message, ErrorType.Unknown, type, null, response.StatusCode);
                    }
                    return reply;
                }
            }
        }

        /// <summary> The service's client settings, for its endpoint. </summary>
        private class IdentityConfig : ClientConfig
        {
            public IdentityConfig()
            {
                ServiceId = "Cognito Identity";
            }

            public override string RegionEndpointServiceName => "cognito-identity";

            public override string ServiceVersion => "2014-06-30";

            public override string UserAgent => "aws-sdk-dotnet-cognito-identity";
        }
    }
}
