namespace RenveVan.Data
{
    /// <summary>
    /// A document; Path names its folders ("a/b/"), and Link, when set, is a download URI format
    /// whose {0} takes the file's id and token.
    /// </summary>
    public class File : FolderFile
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public long Size { get; set; }
        public string Link { get; set; }
    }
}
