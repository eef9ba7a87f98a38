namespace RenveVan.Data
{
    /// <summary>
    /// A pending operation of the member's inbox, for example Type "CONFIRM" of a new address
    /// (Value) for the email Field "businessEmail".
    /// </summary>
    public class InboxOperationItem
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public string Field { get; set; }
        public string Value { get; set; }
    }
}
