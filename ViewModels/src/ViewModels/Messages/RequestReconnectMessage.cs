/*
 * An empty message class; it carries no data, only its type.
 */
namespace ViewModels.Messages
{
    public class RequestReconnectMessage
    {
    }
}
