/*
 * Pairs a Server2 value with the host name it stands for.
 */
namespace IxtaVia.Client
{
    public class Host
    {
        public Server2 Name { get; set; }
        public string Address { get; set; }
    }
}
