namespace ViewModels
{
    /// <summary>A choice of the phones a calendar state applies to: one phone's extension, or all of them comma-separated.</summary>
    public class CalendarStatePhoneViewModel
    {
        public CalendarStatePhoneViewModel(string name, string value, bool isAll)
        {
            Name = name;
            Value = value;
            IsAll = isAll;
        }

        public string Name { get; }
        public string Value { get; }
        public bool IsAll { get; }

        public override string ToString() => Name;
    }
}
