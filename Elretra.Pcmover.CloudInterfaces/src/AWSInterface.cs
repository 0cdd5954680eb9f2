/*
 * Signs a user in and turns that sign-in into AWS credentials for S3 work. A user can sign in
 * through the Cognito hosted login page, using an authorization code with PKCE and either an
 * embedded dialog or the default browser plus a local HTTP listener. A user can also arrive with a
 * Google sign-in handed over by an IGCSInterface. Either id token is passed to a Cognito identity
 * pool, and GetCredentialsIntAsync refreshes that token five minutes before its recorded expiry.
 * The listing and deleting methods take credentials from GetCredentialsIntAsync and use the bucket
 * region set through Region. UserPoolId must be set before a Cognito login so that UserPoolRegion
 * is known, and LogoutAsync and Dispose clear the shared credential and token fields.
 */
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Flurl;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Elretra.Pcmover.CloudAuthentication;
using Elretra.Pcmover.Contracts;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace Elretra.Pcmover.CloudInterfaces
{
    /// <summary>
    /// Holds one session at a time: each login, access-key setting or logout replaces the
    /// credential fields that the S3 methods and GetCredentialsAsync read.
    /// </summary>
    public class AWSInterface : IAWSInterface
    {
        /// <summary>
        /// Reading throws when no token is stored, which includes the state before any login and
        /// after LogoutAsync or Dispose cleared it.
        /// </summary>
        public string RefreshToken { 
            get
            {
                if (string.IsNullOrWhiteSpace(m_refreshToken)) {
                    throw new Exception("No credentials available");
                }
                return m_refreshToken;
            }
            private set
            {
                m_refreshToken = value;
            }
        }
        /// <summary>
        /// Filled only by the Cognito login from the id token's email claim; it is null when that
        /// claim is missing or appears more than once.
        /// </summary>
        public string UserEmail { get; private set; }

        /// <summary>
        /// Write-only; the name is turned into a RegionEndpoint that S3 clients use, and that
        /// SetIdTokenAsync falls back to when the identity pool id has no region prefix. An unknown
        /// name surfaces as a plain Exception carrying the original message.
        /// </summary>
        public string Region
        {
            set
            {
                try
                {
                    m_bucketRegion = RegionEndpoint.GetBySystemName(value);
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
            }
        }

        private string _userPoolId;
        public string IdentityPoolId { get; set; }
        public string ClientId { get; set; }
        /// <summary>
        /// Setting the pool id also derives UserPoolRegion from the text before the first
        /// underscore, e.g. "eu-west-1_Abc" gives "eu-west-1"; with no underscore, or one at
        /// position 0, UserPoolRegion keeps its previous value.
        /// </summary>
        public string UserPoolId
        {
            get
            {
                return _userPoolId;
            }
            set
            {
                _userPoolId = value;
                var splitIt = _userPoolId.IndexOf('_');
                if (splitIt > 0)
                {
                    UserPoolRegion = UserPoolId.Substring(0, splitIt);
                    Trace.WriteLine("User pool region: " + UserPoolRegion);
                }
            }
        }
        /// <summary>
        /// Used to build the hosted UI URLs and as the region of the client that refreshes Cognito
        /// tokens.
        /// </summary>
        public string UserPoolRegion { get; set; }
        /// <summary>
        /// The login key given to CognitoAWSCredentials; the value "accounts.google.com" also tells
        /// RefreshTokens to refresh through the Google interface.
        /// </summary>
        public string ProviderName { get; private set; }

        public string Domain { get; set; }
        /// <summary>
        /// Set during DoOAuth2AuthenticationAsync and read again by LogoutAsync, so a logout uses
        /// the same browser mode as the login before it.
        /// </summary>
        private bool UseEmbeddedBrowser { get; set; }
        private string m_refreshToken;
        private DateTime m_refreshAfter; // The time when a refresh should be attempted
        private RegionEndpoint m_bucketRegion;
        /// <summary>
        /// The credentials that GetCredentialsIntAsync hands out; null means anonymous access.
        /// </summary>
        private AWSCredentials m_credentials;
        /// <summary>
        /// Kept apart from m_credentials because the refresh check keys off this field: after a
        /// Cognito or Google login both refer to the same object, but SetCredentialsFromAccessKey
        /// replaces only m_credentials.
        /// </summary>
        private CognitoAWSCredentials m_cognitoCredentials;
        /// <summary>
        /// Non-null only after SetGCSInterfaceAsync; LogoutAsync uses it to pick the Google logout
        /// path.
        /// </summary>
        private IGCSInterface m_gcs;

        /// <summary>
        /// Page served to the browser tab once the local redirect is done: on the second login
        /// request, and on logout when no final URL is given.
        /// </summary>
        private static string responseString = "<!doctype html>\r\n<html>\r\n<head>\r\n<title>Close Me</title>\r\n</head>\r\n<body>PCmover AWS Authentication succeeded, you may close this tab.</body>\r\n</html>";

        /// <summary>
        /// Tries the fixed ports in order and returns the first listener that starts, with its
        /// port; if none starts it returns null and listenPort stays 0. Callers build their
        /// redirect URL from the returned port, so the port picked here is the one the hosted UI
        /// redirects to.
        /// </summary>
        private HttpListener CreateHttpListener(out int listenPort)
        {
            listenPort = 0;
            HttpListener listener = null;
            List<int> listenPorts = new List<int>();
            listenPorts.Add(29717);
            listenPorts.Add(8080);
            listenPorts.Add(80);
            // It would be nice if we could dynamically select a port or use a wildcard.
            // Docs say we could use something like "http://localhost:0/pcmover/"
            // but doing so seems to result in an invalid redirect_url error...
            foreach (var port in listenPorts)
            {
                try
                {
                    // A new listener is made for each attempt; on failure its prefixes are cleared
                    // and the reference dropped, so the next port starts clean.
                    listener = new HttpListener();
                    var listenUri = $"http://localhost:{port}/pcmover/";
                    listener.Prefixes.Add(listenUri);
                    listener.Start();
                    listenPort = port;
                    break;
                }
                catch (Exception e)
                {
                    Trace.WriteLine($"Exception listening on port {port}: {e.Message}");
                    listener?.Prefixes.Clear();
                    listener = null;
                }
            }
            return listener;
        }

        /// <summary>
        /// Runs a full hosted-UI login. It picks the browser mode, makes a PKCE challenge and a
        /// random state value, and obtains the authorization code through the dialog or the local
        /// listener. It then checks the state, exchanges the code at the token endpoint, reads the
        /// email, and builds identity-pool credentials. Cancellation passes through unchanged.
        /// NotAuthorized errors from either Cognito client become AuthenticationException, and any
        /// other error becomes a plain Exception with the same message.
        /// </summary>
        public async Task DoOAuth2AuthenticationAsync(string redirectUrl, CancellationToken ct)
        {
            try
            {
                // first time we attempt Cloud Login, on development machines, try to get
                // an external browser
                UseEmbeddedBrowser = false;
                try
                {
                    // A registry value of 0 selects the embedded dialog. A missing key or value, a
                    // value that is not an int, or any registry error leaves the external browser
                    // in use.
                    var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                        .OpenSubKey("SOFTWARE\\Elretra\\PCmover");
                    if (key != null)
                    {
                        var value = key.GetValue("UseBrowserForGoogleLogin", 1) as int?;
                        UseEmbeddedBrowser = (value ?? 1) == 0;
                    }
                }
                catch
                {
                }

                var idToken = string.Empty;

                if (string.IsNullOrWhiteSpace(Domain))
                {
                    Domain = "pcmover";
                }

                // The caller's redirect URL only matters in embedded mode; external mode replaces
                // it with the listener's callback URL below.
                if (UseEmbeddedBrowser && string.IsNullOrWhiteSpace(redirectUrl))
                {
                    redirectUrl = "pcmover://";
                }

                var challengeMethod = "S256";
                // S256 means the authorize request carries a hash of the verifier, and the
                // verifier itself is sent only with the token request.
                var codeChallenge = new CodeChallenge(challengeMethod);
                var stateGuid = Guid.NewGuid().ToString();
                var stateGuidResponse = string.Empty;
                string authorizationCode = null;

                HttpListener listener = null;

                if (!UseEmbeddedBrowser)
                {
                    // If no port could be bound, the listener is null and the URL uses port 0.
                    // Neither branch below then runs, so stateGuidResponse stays empty and the
                    // state check throws "Invalid authentication state".
                    listener = CreateHttpListener(out int listenPort);
                    redirectUrl = $"http://localhost:{listenPort}/pcmover/callback";
                    Trace.WriteLine("Redirect Url: " + redirectUrl);
                }

                // NullValueHandling.Remove leaves out parameters whose value is null, such as an
                // unset ClientId, instead of sending them empty.
                Url authUrl = $"https://{Domain}.auth.{UserPoolRegion}.amazoncognito.com/login"
                                    .SetQueryParams(new
                                    {
                                        client_id = ClientId,
                                        response_type = "code",
                                        state = stateGuid,
                                        redirect_uri = redirectUrl,
                                        identity_provider = "true",
                                        code_challenge_method = challengeMethod,
                                        code_challenge = codeChallenge.Challenge
                                    },
                                    NullValueHandling.Remove);
                var authUrlText = authUrl.ToString();
                Trace.WriteLine("Auth Url: " + authUrlText);
                if (UseEmbeddedBrowser)
                {
                    // The dialog is not given the token, so cancellation is checked only once it
                    // returns; a null result means the dialog ended without reaching the redirect.
                    var queryResult = await AuthenticationDialog.AuthenticateAsync(authUrl, redirectUrl, IntPtr.Zero).ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();
                    if (queryResult == null)
                    {
                        throw new OperationCanceledException("Authentication failed or cancelled");
                    }
                    authorizationCode = queryResult["code"];
                    stateGuidResponse = queryResult["state"];
                }
                else if (listener != null)
                {
                    // A cancel stops the listener, which ends the wait for the browser's request.
                    var stopOnCancel = ct.Register(listener.Stop);
                    try
                    {
                        // The URL is handed to the shell to open in the default browser, and the
                        // first request to arrive is the callback carrying code and state.
                        Process.Start(authUrlText);
                        var requestContext = await listener.GetContextAsync().ConfigureAwait(false);
                        var request = requestContext.Request;
                        var url = new Url(request.Url);
                        authorizationCode = (string)url.QueryParams["code"];
                        stateGuidResponse = (string)url.QueryParams["state"];
                        var response = requestContext.Response;
                        // Redirecting to the callback URL with "?Close" makes the browser send a
                        // second request, which gets the close page below; both requests must
                        // reach this listener before it stops.
                        response.StatusCode = 302;
                        response.AddHeader("Location", redirectUrl + "?Close");
                        response.Close();

                        // get the request to send to the close URL
                        requestContext = await listener.GetContextAsync().ConfigureAwait(false);
                        request = requestContext.Request;
                        url = new Url(request.Url);
                        response = requestContext.Response;
                        byte[] buffer = Encoding.UTF8.GetBytes(responseString);
                        response.ContentLength64 = buffer.Length;
                        Stream output = response.OutputStream;
                        output.Write(buffer, 0, buffer.Length);
                        output.Close();
                    }
                    catch (Exception) when (ct.IsCancellationRequested)
                    {
                        throw new OperationCanceledException(ct);
                    }
                    finally
                    {
                        // The registration is released before the stop, so a cancel that arrives
                        // later no longer calls Stop on this listener.
                        stopOnCancel.Dispose();
                        listener.Stop();
                        listener = null;
                    }
                }

                // This rejects a response that lacks the state made for this attempt, including
                // the case where no code was received at all.
                if (stateGuid != stateGuidResponse)
                {
                    throw new Exception("Invalid authentication state");
                }

                // We got a valid authenticated session from the cloud login
                // Now get the refresh token and access token from the cloud response
                try
                {
                    var cloudAuthUrl = $"https://{Domain}.auth.{UserPoolRegion}.amazoncognito.com/oauth2/token";
                    // Building the query on an empty string gives a URL that is only a query, and
                    // its Query text becomes the form body. redirect_uri must equal the value sent
                    // in the authorize request.
                    var postParams = string.Empty.SetQueryParams(new
                    {
                        grant_type = "authorization_code",
                        client_id = ClientId,
                        code = authorizationCode,
                        code_verifier = codeChallenge.Verifier,
                        redirect_uri = redirectUrl
                    },
                                    NullValueHandling.Remove);
                    var postValues = postParams.Query;
                    var httpClient = new System.Net.Http.HttpClient();
                    var requestMessage = await httpClient.PostAsync(cloudAuthUrl,
                        new System.Net.Http.StringContent(postValues, Encoding.UTF8, "application/x-www-form-urlencoded"), ct).ConfigureAwait(false);
                    var downloadString = await requestMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();
                    // The body is parsed whatever the HTTP status; an error body without
                    // expires_in makes the int cast throw, which the outer handler turns into a
                    // plain Exception.
                    var json = JObject.Parse(downloadString);
                    idToken = (string)json["id_token"];
                    m_refreshToken = (string)json["refresh_token"];
                    // expires_in is in seconds, e.g. 3600 schedules a refresh 55 minutes from now.
                    var expiresIn = (int)json["expires_in"];
                    SetTokenExpiration(expiresIn);
                }
                catch (Exception)
                {
                    throw;
                }

                ct.ThrowIfCancellationRequested();

                // Try to get the user's email from the idToken
                try
                {
                    // The token is only decoded here; Single throws when there are zero or several
                    // email claims, and the catch then leaves UserEmail null.
                    var tokenHandler = new JwtSecurityToken(idToken);
                    UserEmail = tokenHandler.Claims.Single(x => x.Type == "email").Value;
                }
                catch
                {
                    UserEmail = null;
                }

                // Identity pools expect user pool logins under the key
                // "cognito-idp.<region>.amazonaws.com/<user pool id>".
                ProviderName = "cognito-idp." + UserPoolRegion + ".amazonaws.com/" + UserPoolId;
                await SetIdTokenAsync(idToken, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exc) when (exc is Amazon.CognitoIdentity.Model.NotAuthorizedException || exc is Amazon.CognitoIdentityProvider.Model.NotAuthorizedException)
            {
                throw new AuthenticationException(exc.Message);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Adopts an existing Google sign-in: its expiry, refresh token and id token take the place
        /// of a Cognito login, and the interface is kept for later refreshes and logout.
        /// </summary>
        public async Task SetGCSInterfaceAsync(IGCSInterface gcs, CancellationToken ct)
        {
            ProviderName = "accounts.google.com";
            m_gcs = gcs;
            SetTokenExpiration(gcs.ExpiresIn);
            m_refreshToken = gcs.RefreshToken;
            await SetIdTokenAsync(gcs.IdToken, ct).ConfigureAwait(false);
        }
        /// <summary>
        /// Requires an id token, a provider name and an identity pool id, and otherwise throws
        /// ArgumentException. It creates identity-pool credentials with the token as a login, then
        /// fetches them at once so that a bad token fails here rather than on the first S3 call.
        /// </summary>
        private async Task SetIdTokenAsync(string idToken, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(idToken) || string.IsNullOrWhiteSpace(ProviderName) ||
                string.IsNullOrWhiteSpace(IdentityPoolId))
            {
                throw new ArgumentException(nameof(SetIdTokenAsync));
            }

            var baseRegion = m_bucketRegion;
            // An identity pool id such as "us-east-1:..." names its own region before the colon;
            // without a prefix the bucket region is used, so Region must have been set.
            var splitIt = IdentityPoolId.IndexOf(':');
            if (splitIt > 0)
            {
                baseRegion = RegionEndpoint.GetBySystemName(IdentityPoolId.Substring(0, splitIt));
            }
            m_cognitoCredentials = new CognitoAWSCredentials(IdentityPoolId, baseRegion);
            m_cognitoCredentials.AddLogin(ProviderName, idToken);
            m_credentials = m_cognitoCredentials;
            await GetCredentialsIntAsync(ct).ConfigureAwait(false);
        }

        // Used by _cognito_ clients to get fresh id token
        private async Task<string> RefreshTokens(CancellationToken ct)
        {
            // The Google path delegates the refresh and copies the new refresh token and expiry
            // from the interface.
            if (ProviderName == "accounts.google.com")
            {
                await m_gcs.RefreshTokensAsync(ct).ConfigureAwait(false); // May throw
                m_refreshToken = m_gcs.RefreshToken;
                SetTokenExpiration(m_gcs.ExpiresIn);
                return m_gcs.IdToken;
            }

            var region = RegionEndpoint.GetBySystemName(UserPoolRegion);
            // A refresh needs no AWS identity, so anonymous credentials are used. The
            // REFRESH_TOKEN flow returns a new id token and expiry but leaves the stored refresh
            // token as it was.
            AmazonCognitoIdentityProviderClient client = new AmazonCognitoIdentityProviderClient(new AnonymousAWSCredentials(), region);
            var authResult = await client.InitiateAuthAsync(new InitiateAuthRequest
            {
                AuthFlow = AuthFlowType.REFRESH_TOKEN,
                ClientId = ClientId,
                AuthParameters = new Dictionary<string, string>
                {
                    {"REFRESH_TOKEN", m_refreshToken}
                }
            }, ct).ConfigureAwait(false);
            SetTokenExpiration(authResult.AuthenticationResult.ExpiresIn);
            return authResult.AuthenticationResult.IdToken;
        }

        /// <summary>
        /// Returns anonymous credentials when none are set. When Cognito credentials exist and the
        /// refresh time has passed, it first gets a new id token and adds it as the login, then
        /// fetches and returns the current credentials.
        /// </summary>
        private async Task<AWSCredentials> GetCredentialsIntAsync(CancellationToken ct)
        {
            if (m_credentials == null)
            {
                return new AnonymousAWSCredentials();
            }
            // Cognito?
            if (m_cognitoCredentials != null && DateTime.Now >= m_refreshAfter)
            {
                // Refresh idToken, which apparently is the only way to refresh the Cognito credentials
                var idToken = await RefreshTokens(ct).ConfigureAwait(false);
                m_cognitoCredentials.AddLogin(ProviderName, idToken);
            }
            try
            {
                // Throws if SSO token is expired (1 hour)
                await m_credentials.GetCredentialsAsync().ConfigureAwait(false);
                ct.ThrowIfCancellationRequested();
                return m_credentials;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception getting credentials: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Lists one page of up to 1000 keys under the prefix and returns the distinct first path
        /// segment after the prefix, in order of first appearance. For example, with prefix
        /// "jobs/", the keys "jobs/a/x", "jobs/a/y" and "jobs/b" give ["a", "b"].
        /// </summary>
        public async Task<List<string>> FindObjectsAsync(string bucket, string prefix, CancellationToken ct)
        {
            var credentials = await GetCredentialsIntAsync(ct).ConfigureAwait(false);
            var objects = new List<string>();
            try
            {
                using (var s3Client = new AmazonS3Client(credentials, m_bucketRegion))
                {
                    ListObjectsV2Response response = await s3Client.ListObjectsV2Async(new ListObjectsV2Request
                    {
                        BucketName = bucket,
                        Prefix = prefix,
                        MaxKeys = 1000
                    }, ct).ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();
                    // Dedupe the returned objects that correspond with the search query
                    foreach (var obj in response.S3Objects)
                    {
                        var parts = obj.Key.Substring(prefix.Length).Split('/');
                        if (!objects.Contains(parts[0]))
                        {
                            objects.Add(parts[0]);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (AmazonS3Exception e)
            {
                HandleS3Exception(e);
                throw;
            }
            catch (Exception e)
            {
                // Errors whose type lies in a Cognito Identity namespace are traced by name, and
                // every non-S3 error is then rethrown unchanged.
                string typeName = e.GetType().FullName;
                if (typeName.StartsWith("Amazon.CognitoIdentity"))
                {
                    Trace.WriteLine("Caught a " + typeName);
                }

                throw;
            }

            return objects;
        }

        /// <summary>
        /// Acts only on PermanentRedirect, which S3 returns when the bucket lies in another region
        /// than the client's. If the inner response carries x-amz-bucket-region, the message names
        /// it, e.g. "Invalid bucket region (us-east-1), use eu-west-1". Other codes return so the
        /// caller rethrows the original.
        /// </summary>
        private void HandleS3Exception(AmazonS3Exception e)
        {
            if (e.ErrorCode == "PermanentRedirect")
            {
                string correctRegion = null;
                // See if we have a correct region
                if (e.InnerException is Amazon.Runtime.Internal.HttpErrorResponseException respException)
                {
                    var response = respException.Response;
                    if (response != null && response.IsHeaderPresent("x-amz-bucket-region"))
                    {
                        correctRegion = response.GetHeaderValue("x-amz-bucket-region");
                    }
                }

                if (correctRegion != null)
                {
                    correctRegion = ", use " + correctRegion;
                }
                throw new Exception($"Invalid bucket region ({m_bucketRegion.SystemName}){correctRegion}");
            }
        }

        /// <summary>
        /// Deletes the keys found by one listing of up to 1000 under the prefix, using one batch
        /// request. It returns true when the listing is empty or the batch reports no errors.
        /// </summary>
        public async Task<bool> DeleteObjectsAsync(string bucket, string prefix, CancellationToken ct)
        {
            var credentials = await GetCredentialsIntAsync(ct).ConfigureAwait(false);
            try
            {
                // Appending '/' keeps "jobs/1" from also matching "jobs/10"; an empty prefix makes
                // Last throw, and that error is rethrown by the general handler.
                if (prefix.Last() != '/')
                {
                    prefix += "/";
                }
                using (var s3Client = new AmazonS3Client(credentials, m_bucketRegion))
                {
                    ListObjectsV2Response response = await s3Client.ListObjectsV2Async(new ListObjectsV2Request
                    {
                        BucketName = bucket,
                        Prefix = prefix,
                        MaxKeys = 1000
                    }, ct).ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();
                    // S3 refuses a delete of no keys; an empty folder has nothing to delete.
                    if (response.S3Objects.Count == 0)
                    {
                        return true;
                    }

                    // In quiet mode the response lists only the keys that failed, so an empty
                    // DeleteErrors means every key was removed.
                    var dor = new DeleteObjectsRequest() { BucketName = bucket, Quiet = true };
                    foreach (var obj in response.S3Objects)
                    {
                        dor.AddKey(obj.Key);
                    }

                    var dorResponse = await s3Client.DeleteObjectsAsync(dor, ct).ConfigureAwait(false);
                    foreach (var de in dorResponse.DeleteErrors)
                    {
                        Trace.WriteLine("AWS delete of " + de.Key + " failed: " + de.Message);
                    }

                    return dorResponse.DeleteErrors.Count == 0;
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (AmazonS3Exception e)
            {
                HandleS3Exception(e);
                throw;
            }
            catch (Exception e)
            {
                string typeName = e.GetType().FullName;
                if (typeName.StartsWith("Amazon.CognitoIdentity"))
                {
                    Trace.WriteLine("Caught a " + typeName);
                }

                throw;
            }
        }

        /// <summary>
        /// Hands out the same credentials as the private method, typed as object.
        /// </summary>
        public async Task<object> GetCredentialsAsync(CancellationToken ct)
        {
            return await GetCredentialsIntAsync(ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Only m_credentials is replaced; Cognito credentials from an earlier login stay in place,
        /// so GetCredentialsIntAsync still refreshes their token when due.
        /// </summary>
        public void SetCredentialsFromAccessKey(string key, string secret)
        {
            try
            {
                m_credentials = new BasicAWSCredentials(key, secret);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Cancellation is checked before anything changes; a null m_credentials makes the next
        /// fetch return anonymous credentials.
        /// </summary>
        public void UseDefaultCredentials(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            m_credentials = null;
        }


        public async Task LogoutAsync(string finalLogoutUrl, CancellationToken ct)
        {
            // A Google sign-in is logged out only through the Google interface and returns early,
            // dropping the Cognito credentials built on it.
            if (m_gcs != null)
            {
                await m_gcs.LogoutAsync(finalLogoutUrl, ct);
                m_gcs = null;
                m_cognitoCredentials = null;
                m_credentials = null;
                m_refreshToken = null;
                return;
            }

            // The Cognito logout opens the hosted /logout endpoint, which redirects to
            // logout_redirect. If no local port can be bound, the method returns with the session
            // fields as they were.
            if (m_cognitoCredentials != null)
            {
                var logout_redirect = "pcmover://"; // embedded browser.. magic URL passed to WM_NAVIGATION!
                HttpListener listener = null;
                if (!UseEmbeddedBrowser)
                {
                    listener = CreateHttpListener(out int listenPort);
                    if (listener == null)
                    {
                        return;
                    }
                    logout_redirect = $"http://localhost:{listenPort}/pcmover/logout";
                    Trace.WriteLine("Redirect Url: " + logout_redirect);
                }

                Url authUrl = $"https://{Domain}.auth.{UserPoolRegion}.amazoncognito.com/logout"
                                    .SetQueryParams(new
                                    {
                                        client_id = ClientId, // login
                                        logout_uri = logout_redirect // server
                                    },
                                    NullValueHandling.Remove);
                var authUrlText = authUrl.ToString();

                if (UseEmbeddedBrowser)
                {
                    // The dialog's result is not needed; it ends once the navigation reaches
                    // logout_redirect.
                    await AuthenticationDialog.AuthenticateAsync(authUrl, logout_redirect, IntPtr.Zero).ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();
                }
                else
                {
                    // For the default browser, Cognito redirects to the pcmover://
                    // So we can't have an invisible Cognito logout, instead we set up
                    // a very short timeout on the server side, and 
                    // follow up with a "close this window" message
                    try
                    {
                        Process.Start(authUrlText);
                        // The watchdog stops the listener after five seconds without a request, so
                        // the wait below ends instead of hanging. cancelTimeout is cancelled once
                        // a request arrives, and the linked token also ends the delay on a caller
                        // cancel.
                        using (CancellationTokenSource cancelTimeout = new CancellationTokenSource())
                        {
                            // Start a thread to cancel the wait, in case the server doesn't redirect as we expect
                            var timeoutTask = Task.Run(async () =>
                            {
                                try
                                {
                                    using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, cancelTimeout.Token))
                                    {
                                        await Task.Delay(TimeSpan.FromSeconds(5), cts.Token).ConfigureAwait(false);
                                        listener.Stop();
                                    }
                                }
                                catch { }
                            });
                            var requestContext = await listener.GetContextAsync().ConfigureAwait(false);
                            ct.ThrowIfCancellationRequested();
                            var response = requestContext.Response;
                            // With a final URL, the browser is sent on there; otherwise it gets
                            // the close page.
                            if (!string.IsNullOrWhiteSpace(finalLogoutUrl))
                            {
                                response.StatusCode = 302; // Redirect
                                response.AddHeader("Location", finalLogoutUrl);
                                response.Close();
                            }
                            else
                            {
                                byte[] buffer = Encoding.UTF8.GetBytes(responseString);
                                response.ContentLength64 = buffer.Length;
                                Stream output = response.OutputStream;
                                output.Write(buffer, 0, buffer.Length);
                                output.Close();
                            }
                            // Cancelling and then awaiting the watchdog ensures it cannot stop the
                            // listener afterwards; its own catch absorbs the cancellation.
                            cancelTimeout.Cancel();
                            await timeoutTask;
                        }
                    }
                    catch (HttpListenerException exc)
                    {
                        Trace.WriteLine("Exception in logoutAsync: " + exc.Message);
                    }
                    finally
                    {
                        listener.Stop();
                    }
                }
                // With these fields cleared, the next credential fetch returns anonymous
                // credentials, and RefreshToken throws until the next login.
                m_cognitoCredentials = null;
                m_credentials = null;
                m_refreshToken = null;
                m_refreshAfter = DateTime.Now;
            }
        }

        /// <summary>
        /// Example: expiresIn 3600 gives now plus 55 minutes; a value under 300 gives a time
        /// already past, so the next fetch refreshes at once.
        /// </summary>
        private void SetTokenExpiration(long expiresIn)
        {
            // Set to refresh five minutes before expiry
            m_refreshAfter = DateTime.Now + TimeSpan.FromSeconds(expiresIn) - TimeSpan.FromMinutes(5);
        }

        #region IDisposable Support
        private bool disposedValue = false;
        /// <summary>
        /// Runs its body only once: it disposes the Cognito credentials and drops every session
        /// reference, whatever the value of disposing. The Google interface is released without
        /// being logged out.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                m_credentials = null;
                m_cognitoCredentials?.Dispose();
                m_cognitoCredentials = null;
                m_refreshToken = null;
                m_gcs = null;
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
