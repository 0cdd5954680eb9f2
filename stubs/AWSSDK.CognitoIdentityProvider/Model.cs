// Stand-in for AWSSDK.CognitoIdentityProvider (Amazon Cognito user pools), which no registry
// serves: only the members the cloud interfaces call.
using System.Collections.Generic;
using System.Net;
using Amazon.Runtime;

namespace Amazon.CognitoIdentityProvider.Model
{
    public class InitiateAuthRequest
    {
        public AuthFlowType AuthFlow { get; set; }

        public string ClientId { get; set; }

        public Dictionary<string, string> AuthParameters { get; set; } = new Dictionary<string, string>();
    }

    public class InitiateAuthResponse
    {
        public AuthenticationResultType AuthenticationResult { get; set; }
    }

    /// <summary> The tokens of a sign-in; ExpiresIn is in seconds. </summary>
    public class AuthenticationResultType
    {
        public int ExpiresIn { get; set; }

        public string IdToken { get; set; }
    }

    /// <summary> The service refused the token given. </summary>
    public class NotAuthorizedException : AmazonServiceException
    {
        public NotAuthorizedException(string message)
            : base(message, ErrorType.Sender, "NotAuthorizedException", null, HttpStatusCode.BadRequest)
        {
        }
    }
}
