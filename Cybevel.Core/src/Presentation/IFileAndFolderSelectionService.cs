using System.Collections.Generic;

namespace Cybevel.Core.Presentation
{
    /// <summary>
    /// A service that exposes native file and folder selection dialogs.
    /// </summary>
    public interface IFileAndFolderSelectionService
    {
        /// <summary>
        /// Opens a native folder selection dialog for selecting a single folder.
        /// </summary>
        /// <param name="title">Optional title to display for the dialog box, with a default
        /// value of "Select a folder".</param>
        /// <returns>A <see cref="FileAndFolderSelectionResult"/> containing the folder selection result.</returns>
        public FileAndFolderSelectionResult SelectFolder(string title = "");

        /// <summary>
        /// Opens a native file selection dialog for selecting or saving a single file.
        /// </summary>
        /// <param name="isSaveFile">A value that indicates whether the dialog should inform the user that the
        /// selected file will be overwritten if it already exists.</param>
        /// <param name="fileSelectionFilters">
        /// A <see cref="IReadOnlyList{T}"/> of <see cref="FileSelectionFilter"/> objects
        /// representing the file types to allow the user to choose from.
        /// If this value is <see langword="null"/>, the filters will be ignored.</param>
        /// <param name="title">Optional title to display for the dialog box, with a default
        /// value of "Select or save a file".</param>
        /// <returns>A <see cref="FileAndFolderSelectionResult"/> containing the file selection result.</returns>
        public FileAndFolderSelectionResult SelectFile(bool isSaveFile,
            IReadOnlyList<FileSelectionFilter> fileSelectionFilters, string title = "");
    }
}
