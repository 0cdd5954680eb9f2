// Stand-in for AWSSDK.CognitoIdentityProvider (Amazon Cognito user pools), which no registry
// serves: only the members the cloud interfaces call. InitiateAuth goes to the service over HTTP.
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.CognitoIdentityProvider
{
    /// <summary>
    /// A user pool client. InitiateAuth is a public call of the service, authorised by what it
    /// carries (a refresh token), so it is sent unsigned whatever credentials are given. The
    /// endpoint is the SDK's own: AWS_ENDPOINT_URL_COGNITO_IDENTITY_PROVIDER or AWS_ENDPOINT_URL
    /// move it.
    /// </summary>
    public class AmazonCognitoIdentityProviderClient
    {
        private readonly ProviderConfig _config;

        public AmazonCognitoIdentityProviderClient(AWSCredentials credentials, RegionEndpoint region)
        {
            _config = new ProviderConfig { RegionEndpoint = region };
        }

        public async Task<InitiateAuthResponse> InitiateAuthAsync(InitiateAuthRequest request, CancellationToken cancellationToken = default)
        {
            var body = new JObject
            {
                ["AuthFlow"] = request.AuthFlow?.Value,
                ["ClientId"] = request.ClientId,
                ["AuthParameters"] = JObject.FromObject(request.AuthParameters)
            };
            using (var client = new HttpClient())
            {
                var content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/x-amz-json-1.1");
                var message = new HttpRequestMessage(HttpMethod.Post, _config.DetermineServiceURL()) { Content = content };
                message.Headers.Add("X-Amz-Target", "AWSCognitoIdentityProviderService.InitiateAuth");
                using (var response = await client.SendAsync(message, cancellationToken).ConfigureAwait(false))
                {
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var reply = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                    if (!response.IsSuccessStatusCode)
                    {
                        var type = (string)reply["__type"] ?? response.StatusCode.ToString();
                        type = type.Substring(type.LastIndexOf('#') + 1);
                        var error = (string)(reply["message"] ?? reply["Message"]) ?? type;
                        if (type == "NotAuthorizedException")
                        {
                            throw new NotAuthorizedException(error);
                        }
                        throw new AmazonServiceException(error, ErrorType.Unknown, type, null, response.StatusCode);
                    }
                    return new InitiateAuthResponse
                    {
                        AuthenticationResult = reply["AuthenticationResult"]?.ToObject<AuthenticationResultType>()
                    };
                }
            }
        }

        /// <summary> The service's client settings, for its endpoint. </summary>
        private class ProviderConfig : ClientConfig
        {
            public ProviderConfig()
            {
                ServiceId = "Cognito Identity Provider";
            }

            public override string RegionEndpointServiceName => "cognito-idp";

            public override string ServiceVersion => "2016-04-18";

            public override string UserAgent => "aws-sdk-dotnet-cognito-identity-provider";
        }
    }

    /// <summary> How InitiateAuth signs in; only the refresh-token flow is used. </summary>
    public class AuthFlowType : ConstantClass
    {
        public static readonly AuthFlowType REFRESH_TOKEN = new AuthFlowType("REFRESH_TOKEN");

        public AuthFlowType(string value)
            : base(value)
        {
        }
    }
}
