/*
 * Holds fixed strings for the plugin's client identity, redirect target and name.
 */
namespace SharePoint.Utilities
{
  internal static class Constants
  {
    public const string ClientId = "00000000-0000-0000-0000-000000000000";
    public const string RedirectUrl = "http://localhost";
    public const string PluginName = "SharePoint";
  }
}
