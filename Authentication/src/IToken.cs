using System;

namespace Authentication
{
    public interface IToken
    {
        string AccessToken { get; set; }
        string RefreshToken { get; set; }
        DateTime ExpiresUtc { get; set; }

        /// <summary>True while the access token is present and not (nearly) expired.</summary>
        bool IsValid(DateTime utcNow);
    }
}
