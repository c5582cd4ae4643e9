/*
 * Carries the outcome of a file or folder dialog: whether the user confirmed a choice, and the
 * chosen path, which the selection service leaves empty on cancel.
 */
namespace Cybevel.Core.Presentation
{
    public class FileAndFolderSelectionResult
    {
        public FileAndFolderSelectionResult(bool fileOrFolderSelected, string path)
        {
            FileOrFolderSelected = fileOrFolderSelected;
            Path = path;
        }

        public bool FileOrFolderSelected { get; set; }
        public string Path { get; set; }
    }
}
