// Stand-in for MSAL's desktop package, which is not served here: its one extension hands the
// broker options on to the broker package.
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Broker;

namespace Microsoft.Identity.Client.Desktop
{
    public static class DesktopExtensions
    {
        public static PublicClientApplicationBuilder WithWindowsDesktopFeatures(this PublicClientApplicationBuilder builder, BrokerOptions brokerOptions)
        {
            return builder.WithBroker(brokerOptions);
        }
    }
}
