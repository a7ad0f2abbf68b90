/*
 * Holds an error text, its detail and a numeric status code. All three are set at construction and
 * can be replaced afterwards through the public setters.
 */
namespace IxtaVia.Client.Base
{
    public class RestFault
    {
        public string Error { get; set; }
        public string ErrorDetail { get; set; }
        public int ErrorStatusCode { get; set; }

        public RestFault(string error, string errorDetail, int errorStatusCode)
        {
            this.Error = error;
            this.ErrorDetail = errorDetail;
            this.ErrorStatusCode = errorStatusCode;
        }
    }
}
