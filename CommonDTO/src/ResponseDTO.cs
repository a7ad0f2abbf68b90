using System.Collections.Generic;

namespace CommonDTO
{
    /// <summary>The answer of a gateway route: Success, or the errors that stopped it.</summary>
    public class ResponseDTO
    {
        public ResponseDTO()
        {
            Errors = new List<ErrorDTO>();
        }

        public ResponseDTO(ErrorDTO error) : this()
        {
            Errors.Add(error);
        }

        public bool Success { get; set; }

        public List<ErrorDTO> Errors { get; set; }
    }

    public class ResponseDTO<T> : ResponseDTO
    {
        public ResponseDTO()
        {
        }

        public ResponseDTO(ErrorDTO error) : base(error)
        {
        }

        public T Data { get; set; }
    }
}
