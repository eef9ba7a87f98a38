using System;
using Localization;

namespace RenveVan.Data
{
    /// <summary>
    /// An entry of the documents tree: a Folder or a File.
    /// </summary>
    public abstract class FolderFile
    {
        public string Type { get; set; }
        public string Title { get; set; }
        public DateTime Date { get; set; }

        public string DateHuman
        {
            get => Date.ToString(Localize.Translate("Format.Date.Day_ddMMyyyy"));
        }
    }
}
