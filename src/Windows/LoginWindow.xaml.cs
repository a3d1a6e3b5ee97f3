using OutputUtils;
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Navigation;
using System.Web;

namespace SharePoint.Windows
{
	/// <summary>
	/// Displays the SharePoint login window, and captures new login tokens
	/// </summary>
	public partial class LoginWindow : Window
	{
		/// <summary>
		/// Gets the authorization code produced by completing the login on the web form
		/// </summary>
		public string AuthorizationCode { get; private set; }

		/// <summary>
		/// Creates a new instance of the login window
		/// </summary>
		public LoginWindow()
		{
			Title = Properties.Resources.LoginWindowTitle;
			InitializeComponent();
			UtilityMethods.SuppressCookiePersistence(this);
		}

		/// <summary>
		/// Called when the window has been loaded
		/// </summary>
		/// <param name="sender">The object that sent the event</param>
		/// <param name="e">The event arguments</param>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			Browser.Navigate(Utilities.Endpoints.LoginUrl);
		}

		/// <summary>
		/// Called before the browser navigates
		/// </summary>
		/// <param name="sender">The object that sent the event</param>
		/// <param name="e">The event arguments</param>
		private void OnNavigating(object sender, NavigatingCancelEventArgs e)
		{
			string url = e.Uri.ToString();

			// Only a navigation to the local redirect address ends the login; other pages load
			// normally.
			if (url.StartsWith("http://localhost/"))
			{
				NameValueCollection query = HttpUtility.ParseQueryString(url);
				AuthorizationCode = query["http://localhost/?code"];
				Close();
			}
		}
	}
}
