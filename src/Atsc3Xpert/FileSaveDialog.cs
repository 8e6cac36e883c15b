using Microsoft.Win32;

namespace Atsc3Xpert
{
    /// <summary>
    /// The save dialog for recordings. One dialog is kept, so it opens where the last file went.
    /// </summary>
    public class FileSaveDialog
    {
        private SaveFileDialog _dialog = new SaveFileDialog();

        /// <summary>
        /// Returns the chosen path, or "" when the dialog is cancelled.
        /// </summary>
        public string Browse(string filter, bool overwritePrompt)
        {
            _dialog.Filter = filter;
            _dialog.OverwritePrompt = overwritePrompt;
            if (_dialog.ShowDialog() == true)
            {
                return _dialog.FileName;
            }
            return "";
        }

        /// <summary>
        /// The 1-based index of the filter chosen in the last Browse.
        /// </summary>
        public int GetTypeIndex()
        {
            return _dialog.FilterIndex;
        }
    }
}
