// Stand-in for AWSSDK.CognitoIdentity (Amazon Cognito Identity), which no registry serves: only the
// members the cloud interfaces call.
using System.Net;
using Amazon.Runtime;

namespace Amazon.CognitoIdentity.Model
{
    /// <summary> The service refused the logins given. </summary>
    public class NotAuthorizedException : AmazonServiceException
    {
        public NotAuthorizedException(string message)
            : base(message, ErrorType.Sender, "NotAuthorizedException", null, HttpStatusCode.BadRequest)
        {
        }
    }
}
