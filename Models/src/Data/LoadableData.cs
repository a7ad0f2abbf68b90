namespace Models
{
    /// <summary>The parts of a company's data; IDataContext.LoadedData lists those loaded so far.</summary>
    public enum LoadableData
    {
        Companies,
        General,
        LocationAndQueues,
        Employees,
        Phones,
        CustomContacts,
        SpeedDial,
        MobilPhone,
        Queue,
        RunPrograms,
        MessageTemplate,
        Template_Add,
        Calendar,
        Log,
        /// <summary>The contacts and their phones: employees, phones and custom contacts are in.</summary>
        ContactElements,
        /// <summary>The exchange has replayed the live call states (CompleteStateEndEvent).</summary>
        HistoryEvents
    }
}
