/*
 * Builds a folder tree from flat files whose Path holds a slash-separated folder path. Add
 * descends one segment at a time, creating subfolders on demand. Each folder's Date becomes the
 * newest date of any file beneath it. FoldersFiles is recomputed on every read and lists
 * subfolders before files, each group ordered by Title.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenveVan.Data
{
    public class Folder : FolderFile
    {
        private List<Folder> Subfolders { get; set; }
        private List<File> Files { get; set; }

        public Folder()
        {
            Type = "FOLDER";
            Subfolders = new List<Folder>();
            Files = new List<File>();
            Date = DateTime.MinValue;
        }

        public List<FolderFile> FoldersFiles =>
            new List<FolderFile>(
                    Subfolders.OrderBy(x => x.Title)
                )
                .Concat(Files.OrderBy(x => x.Title))
                .ToList();

        public void Add(File file)
        {
            // A null, empty or lone-slash path means the file belongs in this folder. A path such
            // as "a/" leaves an empty remainder after the split, so the file lands one level down.
            if (string.IsNullOrEmpty(file.Path) || file.Path.Equals("/"))
            {
                Files.Add(file);
                if (file.Date > this.Date)
                {
                    this.Date = file.Date;
                }
            }
            else
            {
                // Splits off only the first segment: "a/b/c" gives "a" and "b/c", and the
                // remainder is passed down to the subfolder.
                string[] pathParts = file.Path.Split(new []{'/'}, 2);

                // The Title match is exact and case-sensitive, so "Docs" and "docs" become
                // separate folders.
                Folder subfolder = Subfolders.FirstOrDefault(f => f.Title.Equals(pathParts[0]));
                if (subfolder == null)
                {
                    subfolder = new Folder {Title = pathParts[0]};
                    Subfolders.Add(subfolder);
                }

                // Rewrites the file's Path in place, so a file passed in loses its original path.
                file.Path = pathParts.Length > 1 ? pathParts[1] : "";
                subfolder.Add(file);
                // Propagates the newest date upward. The constructor starts Date at MinValue, so
                // any real file date replaces it.
                if (subfolder.Date > this.Date)
                {
                    this.Date = subfolder.Date;
                }
            }
        }


    }
}
