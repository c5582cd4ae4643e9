/*
 * Wraps a Windows API Code Pack folder picker behind IFolderSelectionService. One dialog is built
 * and configured in the constructor and reused by every SelectFolder call, so its settings hold
 * across calls.
 */
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Cybevel.Core.Presentation
{
    public class WindowsAPIFolderSelectionService: IFolderSelectionService
    {
        private CommonOpenFileDialog selectFolderDialog;

        public WindowsAPIFolderSelectionService()
        {
            selectFolderDialog = new CommonOpenFileDialog();
            selectFolderDialog.IsFolderPicker = true; // フォルダ選択モードに設定

            selectFolderDialog.Title = "Export Location"; // タイトル設定

            // 複数選択不可
            selectFolderDialog.Multiselect = false;

            // 存在しないパスは入力できない
            selectFolderDialog.EnsurePathExists = true;

            // 有効でないパスは入力できない
            selectFolderDialog.EnsureValidNames = true;
        }

        public (bool isSuccessed, string folderPath) SelectFolder()
        {
            // Any result other than Ok, such as cancelling, yields (false, string.Empty); with
            // IsFolderPicker set, FileName holds the chosen folder.
            if (selectFolderDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                return (true, selectFolderDialog.FileName);
            }
            else
            {
                return (false, string.Empty);
            }
        }
    }
}
