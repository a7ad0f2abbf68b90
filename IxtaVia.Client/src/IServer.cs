/*
 * Server targets: the Servers presets including Custom, an IServer contract exposing the endpoint
 * URI, and the Server2 host names.
 */
namespace IxtaVia.Client
{
    public enum Servers
    {
        Local = 0,
        Test = 1,
        Production = 2,
        Custom = 3,
    }

    public interface IServer
    {
        string URI { get; }
    }

    public enum Server2
    {
        Win9,
        Win10,
        Win11,
        win_test01,
        Win13,
        Win14,
        Win15,
        Win16,
        CommunicatorProd01,
        CommunicatorTest01,
        Localhost
    }
}
