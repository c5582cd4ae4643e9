using CommunityToolkit.Mvvm.Messaging;

namespace Cybevel.Core.Messaging
{
    /// <summary>
    /// A messenger supporting message suppression
    /// </summary>
    public interface ISuppressibleMessenger : IMessenger
    {
        /// <summary>
        /// Suppress ALL messages.
        /// </summary>
        public void SuppressMessages();

        /// <summary>
        /// Resume messaging, causing queued messages to be delivered in order, immediately.
        /// Repeated calls are ignored.
        /// </summary>
        public void ResumeMessages();
    }
}
