/*
 * Pairs a label shown in a file dialog's type list with the extension pattern that the selection
 * service turns into a dialog filter.
 */
namespace Cybevel.Core.Presentation
{
    public class FileSelectionFilter
    {
        public FileSelectionFilter(string displayName, string filter)
        {
            DisplayName = displayName;
            Filter = filter;
        }

        public string DisplayName { get; set; }
        public string Filter { get; set; }
    }
}
