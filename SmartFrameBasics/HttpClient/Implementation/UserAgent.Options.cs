/*
 * Supplies two fixed user-agent strings for HTTP requests: a curl-style value and a browser-style
 * value for Linux. Each is built by putting constant version numbers into its Text property.
 */
namespace SmartFrame.Basic.HttpClient.Implementation
{
    public class CurlAgent : IAgentProvider
    {
        const string version = "7.64.1";

        public string Text => $"curl/{version}";
    }

    public class MozillaAgent : IAgentProvider
    {
        const string version = "5.0";

        const string AppleWebKitVersion = "537.36";
        
        const string SafariVersion = "537.36";

        const string ChromeVersion = "51.0.2704.106";

        const string OperaVersion = "38.0.2220.41";

        public string Text => $"Mozilla/{version} (X11; Linux x86_64) AppleWebKit/{AppleWebKitVersion} (KHTML, like Gecko) Chrome/{ChromeVersion} Safari/{SafariVersion} OPR/{OperaVersion}";
    }
}
