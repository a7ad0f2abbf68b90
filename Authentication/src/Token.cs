using System;

namespace Authentication
{
    public class Token : IToken
    {
        /// <summary>A token counts as expired this long before its end, so a request sent with it still arrives in time.</summary>
        public static readonly TimeSpan ExpiryMargin = TimeSpan.FromSeconds(30);

        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime ExpiresUtc { get; set; }

        public bool IsValid(DateTime utcNow) => !string.IsNullOrEmpty(AccessToken) && utcNow < ExpiresUtc - ExpiryMargin;
    }
}
