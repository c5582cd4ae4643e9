/*
 * Shows Windows common file dialogs to pick a file to open or save, or a folder, and reports the
 * outcome as a FileAndFolderSelectionResult. One open dialog and one save dialog are built in the
 * constructor and reused by every call, so each call resets the title, the filters and the folder
 * mode before showing the dialog. Both public methods go through one routine, which for saves also
 * appends the chosen filter's extension when the typed name lacks it.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Collections.Generic;
using System.Linq;

namespace Cybevel.Core.Presentation
{
    public class WindowsAPIFileAndFolderSelectionService : IFileAndFolderSelectionService
    {
        public WindowsAPIFileAndFolderSelectionService()
        {
            // Single selection only; the dialog itself rejects invalid names and paths that do not
            // exist.
            selectionDialog = new CommonOpenFileDialog()
            {
                Multiselect = false,
                EnsurePathExists = true,
                EnsureValidNames = true
            };

            // The save dialog asks before overwriting an existing file.
            saveDialog = new CommonSaveFileDialog()
            {
                EnsurePathExists = true,
                EnsureValidNames = true,
                OverwritePrompt = true
            };
        }

        public FileAndFolderSelectionResult SelectFile(bool isSaveFile, IReadOnlyList<FileSelectionFilter> fileSelectionFilters, string title = "")
        {
            return InternalSelectFileOrFolder(isSaveFile, fileSelectionFilters, title, false);
        }

        public FileAndFolderSelectionResult SelectFolder(string title = "")
        {
            // Folder mode passes an empty filter list and never uses the save dialog.
            return InternalSelectFileOrFolder(false, new List<FileSelectionFilter>(), title, true);
        }

        private FileAndFolderSelectionResult InternalSelectFileOrFolder(
            bool isSaveFile, IReadOnlyList<FileSelectionFilter> fileSelectionFilters,
            string title, bool isFolderSelection)
        {
            CommonFileDialog dialog;

            if (isSaveFile)
            {
                dialog = saveDialog;
            }
            else
            {
                dialog = selectionDialog;
                // Set on every open call because the shared dialog would otherwise keep the folder
                // flag from the previous call.
                selectionDialog.IsFolderPicker = isFolderSelection;
            }

            dialog.Title = title;
            // Cleared because the shared dialog would otherwise keep the filters from earlier
            // calls.
            dialog.Filters.Clear();

            foreach (var filter in fileSelectionFilters)
            {
                dialog.Filters.Add(new CommonFileDialogFilter(filter.DisplayName, filter.Filter));
            }

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                string selectedPath = dialog.FileName;

                if (isSaveFile)
                {
                    // The selected filter index is 1-based, hence the range check and the minus
                    // one. If the user types notes under a filter whose first extension is txt,
                    // the path becomes notes.txt, while a name already ending in txt is left as it
                    // is.
                    if (dialog.SelectedFileTypeIndex > 0 && dialog.SelectedFileTypeIndex <= dialog.Filters.Count)
                    {
                        var extension = dialog.Filters[dialog.SelectedFileTypeIndex - 1].Extensions.First();

                        if (!selectedPath.EndsWith(extension))
                        {
                            selectedPath += $".{extension}";
                        }
                    }
                }

                return new FileAndFolderSelectionResult(true, selectedPath);
            }

            // A cancelled or closed dialog gives false and an empty path.
            return new FileAndFolderSelectionResult(false, string.Empty);
        }

        private readonly CommonOpenFileDialog selectionDialog;
        private readonly CommonSaveFileDialog saveDialog;
    }
}
