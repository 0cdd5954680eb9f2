/*
 * Signs a user in to Google and keeps the resulting credential for Cloud Storage calls.
 * DoOAuth2AuthenticationAsync reads the client id and secret from an "installed" client JSON. A
 * registry value then picks one of two logins: its own PKCE code flow in an embedded dialog, or
 * the Google library's browser flow. Afterwards it refreshes an expired token, validates the ID
 * token to learn the user's email and name, and can require membership of a group. The credential
 * ends up in m_httpInitializer; service-account and application-default logins set it too.
 * FindObjectsAsync, DeleteObjectsAsync and GetCredentialsAsync read it after trying to refresh an
 * expired user token, so one of the login methods must run first.
 */
using Flurl;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Auth;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Http;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Storage.v1;
using Google.Apis.Util.Store;
using Google.Cloud.Storage.V1;
using Elretra.Pcmover.CloudAuthentication;
using Elretra.Pcmover.Contracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Elretra.Pcmover.CloudInterfaces
{

    public class GCSInterface : IGCSInterface, ICloudStorageCommon, IDisposable

    {
        /// <summary>
        /// Credential handed to every Google service built here to authorize its requests; set by
        /// any of the three login methods and cleared by LogoutAsync and Dispose.
        /// </summary>
        IConfigurableHttpClientInitializer m_httpInitializer;
        /// <summary>
        /// Set only by the interactive OAuth2 login; RefreshToken, IdToken, ExpiresIn and the token
        /// refreshes all read it.
        /// </summary>
        UserCredential m_userCredential;
        bool disposedValue;

        /// <summary>
        /// Throws when no interactive login has happened, or when the token response carried no
        /// refresh token.
        /// </summary>
        public string RefreshToken
        {
            get
            {
                if (m_userCredential == null || string.IsNullOrWhiteSpace(m_userCredential.Token.RefreshToken))
                {
                    throw new Exception("No credentials available");
                }
                return m_userCredential.Token.RefreshToken;
            }
        }
        public string UserEmail { get; private set; }

        /// <summary>
        /// When non-blank, login asks for the directory group-member scope and fails unless the
        /// signed-in user belongs to this group, so it must be set before
        /// DoOAuth2AuthenticationAsync.
        /// </summary>
        public string RequiredGroup { get; set; }

        public string IdToken
        {
            get
            {
                if (m_userCredential == null || string.IsNullOrWhiteSpace(m_userCredential.Token.IdToken))
                {
                    throw new Exception("No credentials available");
                }
                return m_userCredential.Token.IdToken;
            }
        }

        public string Name { get; private set; }

        /// <summary>
        /// On success the user credential, m_httpInitializer, UserEmail and Name are all set;
        /// cancellation surfaces as OperationCanceledException and any other failure as a plain
        /// Exception with only the message.
        /// </summary>
        public async Task DoOAuth2AuthenticationAsync(string clientSecretJSON, string userNameHint, bool requestStorageScope, CancellationToken ct)
        {
            try
            {
                var deserJsonSettings = new JsonSerializerSettings();
                deserJsonSettings.CheckAdditionalContent = false; // default value is false, no need to change; set to true to see if the returned JToken object has also more content than a single JSON object  and to test other usage

                string clientId;
                string clientSecret;
                string tokenEndpoint;
                string authEndpoint;

                try
                {
                    // Expects a top-level "installed" object; a missing field leaves its variable
                    // null, while malformed JSON is rethrown with its message only.
                    dynamic jsonToken = JsonConvert.DeserializeObject(clientSecretJSON, deserJsonSettings);
                    var installedJsonToken = jsonToken.installed;
                    clientId = installedJsonToken.client_id;
                    clientSecret = installedJsonToken.client_secret;
                    authEndpoint = installedJsonToken.auth_uri;
                    tokenEndpoint = installedJsonToken.token_uri;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }

                var useBrowser = true;
                try
                {
                    // Reads the 64-bit registry view; when the key or value is missing, or reading
                    // fails, the browser flow stays selected.
                    var registryKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Elretra\PCmover");
                    if (registryKey != null)
                    {
                        // The default 1 covers a missing value, and GetValueOrDefault(1) covers a
                        // value that is not a DWORD, so only an explicit 0 turns the browser off.
                        useBrowser = (registryKey.GetValue("UseBrowserForGoogleLogin", 1) as int?).GetValueOrDefault(1) != 0;
                    }
                }
                catch { };



                // These scopes make Google return an ID token carrying email and name, which the
                // payload check below depends on.
                var scopes = new List<string>() { "openid", "email", "profile" };

                if (!string.IsNullOrWhiteSpace(RequiredGroup))
                {
                    scopes.Add(DirectoryService.Scope.AdminDirectoryGroupMemberReadonly);
                }

                if (requestStorageScope)
                {
                    scopes.Add(StorageService.Scope.DevstorageReadWrite);
                }
                // Embedded-dialog path: performs the authorization-code exchange by hand instead
                // of through the library broker.
                if (!useBrowser)
                {
                    string redirectUrl = "http://localhost";  // should be ignored for user-agent (desktop) Oauth 

                    HttpClient httpClient = new HttpClient();
                    string code = null;
                    string codeChallengeMethod = "S256";
                    // The verifier stays in this method and the S256 challenge derived from it
                    // goes into the auth URL; sending the verifier in the token request proves the
                    // same client started the login.
                    var codeChallenge = new CodeChallenge(codeChallengeMethod);

                    // Random state value that must come back unchanged, so a redirect not produced
                    // by this request is rejected.
                    string stateGuid = Guid.NewGuid().ToString();

                    NameValueCollection nameValueCollection = null;
                    // access_type=offline asks Google for a refresh token, and
                    // prompt=select_account makes the user choose an account even when one is
                    // signed in.
                    string uri = authEndpoint.SetQueryParams(new
                    {
                        client_id = clientId,
                        response_type = "code",
                        prompt = "select_account",
                        state = stateGuid,
                        scope = string.Join(" ", scopes),
                        redirect_uri = redirectUrl,
                        access_type = "offline",
                        code_challenge_method = codeChallengeMethod,
                        code_challenge = codeChallenge.Challenge

                    });

                    // The dialog yields the query parameters of the redirect, or null when it ends
                    // without one; the cancellation token is not passed in and is only checked
                    // once the dialog returns.
                    nameValueCollection = await AuthenticationDialog.AuthenticateAsync(uri, redirectUrl, Process.GetCurrentProcess().MainWindowHandle).ConfigureAwait(false);


                    ct.ThrowIfCancellationRequested();

                    if (nameValueCollection == null)
                    {
                        throw new OperationCanceledException("Authentication failed or cancelled");
                    }
                    if (stateGuid != nameValueCollection["state"])
                    {
                        throw new Exception("Invalid authentication state");
                    }

                    string error = nameValueCollection["error"];
                    if (!string.IsNullOrEmpty(error))
                    {
                        throw new Exception("Authentication error: " + error);
                    }

                    code = nameValueCollection["code"];


                    try
                    {
                        // Flurl is used only to url-encode the pairs; Query yields the encoded
                        // "grant_type=authorization_code&client_id=..." text without a leading
                        // question mark, which becomes the form body.
                        var tokenRequestBody = string.Empty.SetQueryParams(
                          new
                          {
                              grant_type = "authorization_code",
                              client_id = clientId,
                              client_secret = clientSecret,
                              code = code,
                              code_verifier = codeChallenge.Verifier,
                              redirect_uri = redirectUrl
                          }).Query;


                        // Posts the form to the token endpoint and turns the reply into a
                        // TokenResponse, raising an exception on an error reply.
                        TokenResponse resp = await TokenResponse.FromHttpResponseAsync(
                          await httpClient.PostAsync(tokenEndpoint,
                          new StringContent(tokenRequestBody, Encoding.UTF8, "application/x-www-form-urlencoded"), ct).ConfigureAwait(false),
                          Google.Apis.Util.SystemClock.Default, Google.ApplicationContext.Logger.ForType<ServiceCredential>()).ConfigureAwait(false);

                        ct.ThrowIfCancellationRequested();

                        // save refresh token for headless calls

                        m_userCredential = new UserCredential(new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
                        {
                            ClientSecrets = new ClientSecrets
                            {
                                ClientId = clientId,
                                ClientSecret = clientSecret

                            },
                            IncludeGrantedScopes = true

                        }), "user", resp);

                    }
                    catch (Exception ex)
                    {
                        // Logs and rethrows unchanged; the outer handler then clears UserEmail and
                        // rewraps the message.
                        Trace.WriteLine("Exception doing google authentication: " + ex.Message);
                        throw;
                    }




                }
                else
                {
                    // Browser path: the library runs the whole flow; NullDataStore keeps no tokens
                    // between runs, so each login prompts again.
                    UserCredential credential;
                    credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(
                        new GoogleAuthorizationCodeFlow.Initializer
                        {
                            ClientSecrets = new ClientSecrets
                            {
                                ClientId = clientId,
                                ClientSecret = clientSecret

                            },
                            LoginHint = userNameHint,
                            Prompt = "select_account"
                        },
                        scopes,
                        "user", ct,
                        new NullDataStore()).ConfigureAwait(false);

                    m_userCredential = credential;
                    ct.ThrowIfCancellationRequested();
                }
                // Both paths join here; a token that is already expired is refreshed before the ID
                // token is read.
                if (m_userCredential.Token.IsExpired(Google.Apis.Util.SystemClock.Default))
                {
                    await m_userCredential.RefreshTokenAsync(ct).ConfigureAwait(false);
                }

                m_httpInitializer = m_userCredential;

                // Checks the ID token's signature and claims; email and name come from its payload
                // rather than from a separate profile call.
                GoogleJsonWebSignature.Payload payload = await GoogleJsonWebSignature.ValidateAsync(m_userCredential.Token.IdToken).ConfigureAwait(false);
                UserEmail = payload.Email;
                Name = payload.Name;

                Trace.WriteLine("GCS logged in user is " + payload.Name + " (" + payload.Email + ")");

                // The membership query is sent with the user's own credential, which is why the
                // group scope was requested above.
                if (!string.IsNullOrWhiteSpace(RequiredGroup))
                {
                    // Create the service.
                    var service = new DirectoryService(new BaseClientService.Initializer
                    {
                        HttpClientInitializer = m_httpInitializer,
                        ApplicationName = "PCmover"
                    });

                    var request = service.Members.HasMember(RequiredGroup, payload.Email);
                    var response = await request.ExecuteAsync().ConfigureAwait(false);

                    if (!response.IsMember.Value)
                        throw new Exception("Membership of " + RequiredGroup + " group required for " + UserEmail);

                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation passes through unwrapped so callers can tell it apart from
                // failures.
                throw;
            }

            catch (Exception ex)
            {
                // Other errors clear UserEmail and are rethrown as a plain Exception carrying only
                // the message.
                UserEmail = null;
                Trace.WriteLine("Exception creating GCS OAuth2 credentials: " + ex.Message);
                throw new Exception(ex.Message);
            }
;

        }

        /// <summary>
        /// Refreshes whether or not the token has expired; only an interactive login provides the
        /// credential it needs.
        /// </summary>
        public async Task RefreshTokensAsync(CancellationToken ct)
        {
            if (m_userCredential == null)
            {
                throw new Exception("No refresh token available");
            }

            await m_userCredential.RefreshTokenAsync(ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Reports the lifetime stated with the current token, not the time left, and falls back to
        /// 3600 seconds when none was stated.
        /// </summary>
        public long ExpiresIn
        {
            get
            {
                if (m_userCredential == null)
                {
                    throw new Exception("No credentials available");
                }
                return m_userCredential.Token.ExpiresInSeconds ?? 3600;
            }
        }

        /// <summary>
        /// Best-effort refresh before each storage call: a failed refresh, or no user credential at
        /// all after a service-account or default login, is swallowed, and the call goes on with
        /// whatever m_httpInitializer holds. Only cancellation propagates.
        /// </summary>
        private async Task UpdateExpiredCredentials(CancellationToken ct)
        {

            ct.ThrowIfCancellationRequested();

            try
            {
                if (m_userCredential.Token.IsExpired(Google.Apis.Util.SystemClock.Default))
                {
                    await m_userCredential.RefreshTokenAsync(ct).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                // we will just try with current credentails;
            }
        }

        /// <summary>
        /// The storage address: Google's, unless the Cloud Storage SDK's emulator setting
        /// STORAGE_EMULATOR_HOST ("host:port" or a URL) names another.
        /// </summary>
        private static string StorageBaseUri
        {
            get
            {
                var host = Environment.GetEnvironmentVariable("STORAGE_EMULATOR_HOST");
                if (string.IsNullOrWhiteSpace(host))
                {
                    return null;
                }
                return (host.StartsWith("http://") || host.StartsWith("https://") ? host : "http://" + host).TrimEnd('/') + "/storage/v1/";
            }
        }

        /// <summary>
        /// Returns the distinct first path segments under prefix, in the order first seen. For
        /// prefix "a/" and objects "a/x/1", "a/x/2" and "a/y" the result is ["x", "y"]; an object
        /// named exactly "a/" contributes an empty string.
        /// </summary>
        public async Task<List<string>> FindObjectsAsync(string bucket, string prefix, CancellationToken ct)
        {
            var ret = new List<string>();

            await UpdateExpiredCredentials(ct);


            var initializer = new BaseClientService.Initializer();
            initializer.HttpClientInitializer = m_httpInitializer;
            initializer.ApplicationName = StorageClientImpl.ApplicationName;
            initializer.BaseUri = StorageBaseUri;


            using (var service = new StorageService(initializer))
            {
                using (var client = new StorageClientImpl(service))
                {
                    try
                    {

                        // Restricts each response to names, sizes and nextPageToken; the token has
                        // to stay in the list or paging would stop after the first page.
                        var options = new ListObjectsOptions
                        {
                            Fields = "items(name),items(size),nextPageToken"
                        };

                        // Yields one raw response per page, and the library follows nextPageToken
                        // to fetch the next page.
                        var pages = client.ListObjectsAsync(bucket, prefix, options).AsRawResponses();

                        await foreach (var page in pages.ConfigureAwait(false))
                        {
                            // A page without items, such as when nothing matches the prefix, ends
                            // the listing.
                            if (page.Items == null)
                            {
                                break;
                            }
                            foreach (var obj in page.Items)
                            {
                                // Cuts off the prefix and keeps only the text up to the next
                                // slash.
                                var parts = obj.Name.Substring(prefix.Length).Split('/');
                                if (!ret.Contains(parts[0]))
                                {
                                    ret.Add(parts[0]);
                                }
                            }
                        }
                    }
                    catch (Google.GoogleApiException ex)
                    {
                        // API errors are reported as the bucket and HTTP status, e.g. "mybucket:
                        // NotFound (404)".
                        throw new Exception($"{bucket}: {ex.HttpStatusCode} ({(int)ex.HttpStatusCode})");
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Deletes the single object whose name equals prefix, not every object under it; returns
        /// true on success and rethrows any other failure as a plain Exception.
        /// </summary>
        public async Task<bool> DeleteObjectsAsync(string bucket, string prefix, CancellationToken ct)
        {
            await UpdateExpiredCredentials(ct);

            var initializer = new BaseClientService.Initializer();
            initializer.HttpClientInitializer = m_httpInitializer;
            initializer.ApplicationName = StorageClientImpl.ApplicationName;
            initializer.BaseUri = StorageBaseUri;


            using (var service = new StorageService(initializer))
            {
                using (var client = new StorageClientImpl(service))
                {
                    try
                    {
                        // note ConfigureAwait - means won't try to come back on this thread after awaiting
                        await client.DeleteObjectAsync(bucket, prefix, null, ct).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("DeleteObjects: " + ex.Message);
                        throw new Exception(ex.Message);
                    }
                }
            }

            return true;



        }

        /// <summary>
        /// Returns the current credential as an object, which is null before any login or after
        /// logout.
        /// </summary>
        public async Task<Object> GetCredentialsAsync(CancellationToken ct)
        {
            await UpdateExpiredCredentials(ct);
            return m_httpInitializer;
        }

        /// <summary>
        /// Replaces m_httpInitializer with a service-account credential scoped to storage
        /// read/write when scoping is needed; m_userCredential is left as it was.
        /// </summary>
        public void SetCredentialsFromServiceAccount(string serviceAccountJSON)
        {
            try
            {
                var serviceAccountCredential = ServiceAccountCredential.FromServiceAccountData(new MemoryStream(Encoding.UTF8.GetBytes(serviceAccountJSON)));
                var credential = GoogleCredential.FromServiceAccountCredential(serviceAccountCredential);
                if (credential.IsCreateScopedRequired)
                {
                    credential = credential.CreateScoped(new[] { StorageService.Scope.DevstorageReadWrite });
                }
                m_httpInitializer = credential;
                // UserEmail takes the service account's Id, since there is no signed-in user.
                UserEmail = serviceAccountCredential.Id;
            }
            catch (Exception ex)
            {
                UserEmail = null;
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Uses Google's application default credentials; UserEmail gets the fixed label "Default"
        /// because no identity is read from them.
        /// </summary>
        public async Task UseDefaultCredentialsAsync(CancellationToken ct)
        {
            try
            {
                var defaultCredential = await GoogleCredential.GetApplicationDefaultAsync(ct).ConfigureAwait(false);
                ct.ThrowIfCancellationRequested();
                m_httpInitializer = defaultCredential;
                UserEmail = "Default";
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                UserEmail = null;
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Forgets both credentials locally without contacting Google; UserEmail and Name keep
        /// their values.
        /// </summary>
        public Task LogoutAsync(string logoutUrl, CancellationToken ct)
        {
            m_userCredential = null;
            m_httpInitializer = null;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only drops the credential references; disposedValue makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                m_httpInitializer = null;
                m_userCredential = null;
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
