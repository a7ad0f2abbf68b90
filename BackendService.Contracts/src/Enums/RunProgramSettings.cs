namespace BackendService.Contracts.Enums.RunProgramSettings
{
    /// <summary>Who a run program applies to: its owner, chosen employees, or everyone in chosen locations.</summary>
    public enum ScopeType
    {
        Personal,
        Employees,
        Locations
    }

    public enum ProgramType
    {
        Url,
        File,
        Script,
        WebRequest
    }

    public enum WebRequestMethodType
    {
        Get,
        Post,
        Put,
        Delete
    }

    /// <summary>The phone status a run program sets when it runs (None leaves it as it is).</summary>
    public enum PhoneStatusType
    {
        None,
        DoNotDisturb,
        Pause
    }

    public enum PhoneEventDirectionType
    {
        Both,
        Incoming,
        Outgoing
    }

    public enum PhoneEventOriginType
    {
        Both,
        Internal,
        External
    }

    public enum UrlExecutionType
    {
        WithInternalBrowser,
        WithDefaultBrowser
    }
}
