namespace Cybevel.Core.Utility
{
    /// <summary>
    /// Describes the saving and loading procedure of serializable objects.
    /// </summary>
    public interface ISaveService
    {
        /// <summary>
        /// Serialize an object to the given tag.
        /// </summary>
        /// <param name="content">The object to be serialized.</param>
        /// <param name="tag">The tag to be used during serialization.</param>
        /// <param name="contentScope">The target scope for saving.</param>
        void Save(object content, string tag, EScope contentScope);

        /// <summary>
        /// Serialize an object to the given path.
        /// </summary>
        /// <param name="content">The object to be serialized.</param>
        /// <param name="path">The saving path.</param>
        void Save(object content, string path);

        /// <summary>
        /// Deserialize the object with the given tag.
        /// </summary>
        /// <typeparam name="T">Target type to be deserialized.</typeparam>
        /// <param name="tag">The tag to be used during deserialization.</param>
        /// <param name="contentScope">The target scope for loading.</param>
        /// <returns>Deserialized object of target type.</returns>
        T Load<T>(string tag, EScope contentScope);

        /// <summary>
        /// Deserialize the object with the given path.
        /// </summary>
        /// <typeparam name="T">Target type to be deserialized.</typeparam>
        /// <param name="path">The destination to load from.</param>
        /// <returns>Deserialized object of target type.</returns>
        T Load<T>(string path);

        /// <summary>
        /// Checks whether a file exists.
        /// </summary>
        /// <param name="tag">The tag of the file to be checked.</param>
        /// <param name="contentScope">The target scope of the file.</param>
        /// <returns>True if the file exists, False if it does not.</returns>
        bool Exists(string tag, EScope contentScope);

        /// <summary>
        /// Checks whether a file exists.
        /// </summary>
        /// <param name="path">The path of the file to be checked.</param>
        /// <returns>True if the file exists, False if it does not.</returns>
        bool Exists(string path);
    }
}
