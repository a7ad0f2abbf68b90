/*
 * An error code with its message, as listed in a response.
 */
namespace CommonDTO
{
    public class ErrorDTO
    {
        public ErrorDTO()
        {
        }

        public ErrorDTO(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; set; }

        public string Message { get; set; }
    }
}
