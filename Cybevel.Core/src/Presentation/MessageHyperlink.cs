using System;

namespace Cybevel.Core.Presentation
{
    /// <summary>
    /// Marks one occurrence of some text in a message as a link to a URL.
    /// </summary>
    public class MessageHyperlink
    {
        public MessageHyperlink(string hyperLinkText, int hyperlinkTextindex, string url)
        {
            HyperlinkText = hyperLinkText;
            HyperlinkTextIndex = hyperlinkTextindex;
            URL = url;

            // Counting starts at 1, and anything below 1 throws. Example: with "see" appearing
            // twice, index 2 links the second "see".
            if (HyperlinkTextIndex < 1)
            {
                throw new ArgumentOutOfRangeException("Hyperlink text target index must be greater than 0.");
            }
        }

        /// <summary>
        ///    Index 1 is the first instance of the hyperlink text in the
        ///    Text property of the MessageBox.
        /// </summary>
        public int HyperlinkTextIndex { get; private set; }

        /// <summary>
        ///    The text that is to be made a hyperlink.
        /// </summary>
        public string HyperlinkText { get; private set; }

        /// <summary>
        ///    The URL of the location the user will be
        ///    navigated to when clicking the hyperlink.
        /// </summary>
        public string URL { get; private set; }
    }
}
