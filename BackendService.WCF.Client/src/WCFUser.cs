namespace BackendService.WCF.Client
{
    /// <summary>
    /// The signed-in user; its access token goes with every call as a message header.
    /// </summary>
    public class WCFUser
    {
        public const string TokenHeaderName = "AccessToken";
        public const string TokenHeaderNamespace = "urn:BackendService.WCF.Client";

        public WCFUser(string accessToken)
        {
            AccessToken = accessToken;
        }

        public string AccessToken { get; }
    }
}
