namespace BackendService.Contracts.Websocket
{
    /// <summary>The parameters of a websocket subscription message (SocketMessage.Parameters).</summary>
    public interface ISocketParameter
    {
    }
}
