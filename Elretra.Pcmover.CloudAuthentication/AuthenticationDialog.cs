using System;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;

namespace Elretra.Pcmover.CloudAuthentication
{
    /// <summary>
    /// The embedded-browser sign-in window: it shows a provider's sign-in page and closes when the
    /// browser is sent on to the redirect URL, handing back that URL's query values (code, state,
    /// error). Closing the window first gives null.
    /// </summary>
    public static class AuthenticationDialog
    {
        /// <summary>
        /// Shows url in a modal window, owned by the window ownerHwnd unless it is zero, on a
        /// thread of its own (the browser control needs a single-threaded apartment).
        /// </summary>
        public static Task<NameValueCollection> AuthenticateAsync(string url, string redirectUrl, IntPtr ownerHwnd)
        {
            var result = new TaskCompletionSource<NameValueCollection>();
            var thread = new Thread(() =>
            {
                try
                {
                    NameValueCollection query = null;
                    using (var form = new Form { Width = 800, Height = 700, StartPosition = FormStartPosition.CenterParent })
                    using (var browser = new WebBrowser { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true })
                    {
                        form.Controls.Add(browser);
                        browser.DocumentTitleChanged += (s, e) => form.Text = browser.DocumentTitle;
                        browser.Navigating += (s, e) =>
                        {
                            var target = e.Url.OriginalString;
                            if (target.StartsWith(redirectUrl, StringComparison.OrdinalIgnoreCase))
                            {
                                e.Cancel = true;
                                query = ParseQuery(target);
                                form.Close();
                            }
                        };
                        form.Load += (s, e) => browser.Navigate(url);
                        if (ownerHwnd == IntPtr.Zero)
                        {
                            form.ShowDialog();
                        }
                        else
                        {
                            form.ShowDialog(new OwnerWindow(ownerHwnd));
                        }
                    }
                    result.TrySetResult(query);
                }
                catch (Exception e)
                {
                    result.TrySetException(e);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            return result.Task;
        }

        /// <summary> The query values of a URL, also of one with a scheme of its own ("pcmover://?code=..."). </summary>
        private static NameValueCollection ParseQuery(string url)
        {
            var start = url.IndexOf('?');
            var query = start < 0 ? string.Empty : url.Substring(start + 1);
            var end = query.IndexOf('#');
            return HttpUtility.ParseQueryString(end < 0 ? query : query.Substring(0, end));
        }

        private class OwnerWindow : IWin32Window
        {
            public OwnerWindow(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
