namespace Authentication
{
    /// <summary>
    /// Keeps the last token between runs, so the user can be signed in again with its refresh token.
    /// </summary>
    public interface ICredentialStore
    {
        void Save(IToken token);

        /// <summary>The stored token, or null when none is stored.</summary>
        IToken Load();

        void Clear();
    }
}
