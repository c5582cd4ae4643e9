/*
 * Declares a contract for asking the user to pick a folder path.
 */
namespace Cybevel.Core.Presentation
{
    public interface IFolderSelectionService
    {
        /// <summary>
        /// フォルダ選択ダイアログを開き、ユーザーに選択されたフォルダパスを返す
        /// </summary>
        (bool isSuccessed, string folderPath) SelectFolder();
    }
}
