using System.IO;
using System.Runtime.Serialization;

namespace Cybevel.Core.Utility
{
    /// <summary>
    /// Serializes objects with DataContractSerializer into per-user or per-machine folders under
    /// "Cybevel" plus the sub-folder name.
    /// </summary>
    public class SaveService : ISaveService
    {

        private readonly string commonSaveFolderPath;
        private readonly string userSaveFolderPath;

        public SaveService(string subFolderName)
        {
            commonSaveFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cybevel", subFolderName);
            userSaveFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cybevel", subFolderName);

            // Only the user folder is created here; the machine folder under CommonApplicationData
            // must already exist before an Application-scope save or load.
            Directory.CreateDirectory(userSaveFolderPath);
        }

        public bool Exists(string tag, EScope contentScope)
        {
            string path = Path.Combine(GetSaveFolderPath(contentScope), tag);
            return Exists(path);
        }

        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public T Load<T>(string tag, EScope contentScope)
        {
            string path = Path.Combine(GetSaveFolderPath(contentScope), tag);
            return Load<T>(path);
        }

        public T Load<T>(string path)
        {

            FileStream fs = null;
            try
            {

                // Nested types are passed as known types so the serializer can handle members
                // declared as types nested inside T.
                Type[] allNestedTypes = GetAllNestedTypes(typeof(T));

                DataContractSerializer serializer = new(typeof(T), allNestedTypes);

                // FileShare.Read lets other readers open the file while it is being loaded.
                fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                return (T)serializer.ReadObject(fs);

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                fs?.Dispose();
            }

        }

        public void Save(object content, string tag, EScope contentScope)
        {
            string path = Path.Combine(GetSaveFolderPath(contentScope), tag);
            Save(content, path);
        }

        public void Save(object content, string path)
        {

            Type[] allNestedTypes = GetAllNestedTypes(content.GetType());

            DataContractSerializer serializer = new(content.GetType(), allNestedTypes);

            // FileMode.Create overwrites any existing file with the same tag.
            FileStream fs = new(path, FileMode.Create);
            serializer.WriteObject(fs, content);
            fs.Dispose();

        }

        /// <summary>
        /// Gets the Save Folder path based on the given <see cref="EScope"></see>. 
        /// </summary>
        /// <param name="contentScope">The <see cref="EScope"> for which the User or Machine save folder path should be retrieved.</see></param>
        private string GetSaveFolderPath(EScope contentScope)
        {
            // Application, the per-machine scope, maps to the common folder; any other scope,
            // including values added later, maps to the user folder.
            return contentScope switch
            {
                EScope.Application => commonSaveFolderPath,
                _ => userSaveFolderPath,
            };
        }

        private Type[] GetAllNestedTypes(Type type)
        {
            var typeList = new List<Type>();
            GetAllNestedTypesRecursive(type, typeList);
            return typeList.ToArray();
        }

        private void GetAllNestedTypesRecursive(Type type, IList<Type> types)
        {
            // The root type is added first, then nested types depth first.
            types.Add(type);
            foreach (var nestedType in type.GetNestedTypes())
            {
                GetAllNestedTypesRecursive(nestedType, types);
            }
        }

    }

}
