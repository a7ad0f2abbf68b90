/*
 * Shows a WebView2 browser for Google sign-in and reads the result from the loaded page. While a
 * navigation runs, a progress bar replaces the browser grid. When navigation completes, the page
 * HTML is fetched. If that HTML contains "Success", the first e-mail address found is sent through
 * the MVVM Light messenger and the login window closes. The user agent is switched to "Chrome"
 * only for accounts.google.com hosts and restored for others.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight.Messaging;
using ViewModels.Messages;

namespace Communicator.Views;

/// <summary>
/// Interaction logic for GoogleLogin.xaml
/// </summary>
public partial class GoogleLogin : Window
{
    #region Constructors
    public GoogleLogin()
    {
        this.InitializeComponent();
        // Starts with an indeterminate progress bar and the browser grid hidden until the first
        // navigation completes.
        this.progress.Visibility = Visibility.Visible;
        this.progress.IsIndeterminate = true;
        this.gridGoogle.Visibility = Visibility.Hidden;
    }

    #endregion Constructors
    #region Properties
    public bool ShowStatusbar { get; set; } = false;

    #endregion Properties

    #region Methods
    private string GetEmailFromString(string response)
    {
        Regex emailRegex = new Regex(@"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*", RegexOptions.IgnoreCase);
        var matches = emailRegex.Matches(response);
        // Returns the first match, or null when the text holds no address.
        return matches.Count > 0 ? matches[0].ToString() : null;
    }
    /// <summary>
    /// Holds the user agent that was in use before it was replaced with "Chrome", so it can be put
    /// back later.
    /// </summary>
    private string originalUserAgent = "";

    private void Browser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
    {
        //replace user agent on google authentication
        var hostUrl = new Uri(e.Uri).Host;
        if (hostUrl.Contains("accounts.google.com"))
        {
            if (this.Browser.CoreWebView2 != null)
            {
                var settings = this.Browser.CoreWebView2.Settings;
                // The check keeps a second Google navigation from overwriting the saved value with
                // "Chrome".
                if (settings.UserAgent != "Chrome") originalUserAgent = settings.UserAgent;
                settings.UserAgent = "Chrome";
            }
        }
        else
        {
            if (this.Browser.CoreWebView2 != null)
            {
                var settings = this.Browser.CoreWebView2.Settings;
                // Restores only if the agent was swapped; any other agent is left as it is.
                if (settings.UserAgent == "Chrome") settings.UserAgent = originalUserAgent;
            }
        }

        this.gridGoogle.Visibility = Visibility.Hidden;
        this.progress.Visibility = Visibility.Visible;
        this.txtUrl.Text = e.Uri;
    }

    private void Browser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        this.progress.Visibility = Visibility.Hidden;
        this.gridGoogle.Visibility = Visibility.Visible;

        GetUserInfoFromWebDocument();
    }

    private async Task GetUserInfoFromWebDocument()
    {
        bool isAuthenticationSuccess = false;
        string htmlContent = await Browser.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML;");
        try
        {
            if(!String.IsNullOrEmpty(htmlContent))
            {
                // ExecuteScriptAsync returns the result JSON-encoded, so escapes are undone and
                // the outer quote characters are stripped; for example "\"<html>...\"" becomes
                // <html>....
                htmlContent = Regex.Unescape(htmlContent);
                htmlContent = htmlContent.Remove(0, 1);
                htmlContent = htmlContent.Remove(htmlContent.Length - 1, 1);

                if (htmlContent.Contains("Success"))
                {
                    isAuthenticationSuccess = true;
                    Messenger.Default.Send(new GoogleAuthenticationResponseMessage() { AuthenticatedMailAdress = GetEmailFromString(htmlContent), 
                                                                                       IsSuccess = isAuthenticationSuccess});
                    Browser.Visibility = Visibility.Hidden;
                    this.loginWindows.Close();
                }
            }

        }
        catch (Exception)
        {
        }
        return;
    }
    #endregion Methods
}
