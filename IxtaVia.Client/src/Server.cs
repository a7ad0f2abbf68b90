namespace IxtaVia.Client
{
    public class Server : IServer
    {
        /// <summary>
        /// base web address

        /// </summary>
        public string BaseAddress { get; }
        /// <summary>
        /// Service prefix
        /// </summary>
        public string ServiceAddress { get; }
        /// <summary>
        /// http://
        /// </summary>
        public string Prefix { get; }

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="prefix">http://</param>
        /// <param name="baseAddress">base fqdn</param>
        /// <param name="serviceAddress">service address</param>
        public Server(string prefix, string baseAddress, string serviceAddress)
        {
            // Values are stored as given; a null part joins as an empty string in URI.
            Prefix = prefix; BaseAddress = baseAddress; ServiceAddress = serviceAddress;
        }

        /// <summary>
        /// Combined uri
        /// </summary>
        public string URI => Prefix + BaseAddress + "/" + ServiceAddress;
    }
}
