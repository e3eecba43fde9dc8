// Stand-in for the phone's isolated storage, compiled into LedKeypad: under Mono the desktop
// IsolatedStorageFile has no application identity. The app's store is the folder that the camera
// stand-in records into. The empty namespaces stand for those of the phone that the page's usings
// name and no call uses.
namespace System.IO.IsolatedStorage
{
    using Microsoft.Phone;

    internal class IsolatedStorageFile
    {
        public static IsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFile();
        }

        public bool FileExists(string path)
        {
            return File.Exists(Path.Combine(IsolatedStore.Folder, path));
        }

        public void DeleteFile(string path)
        {
            File.Delete(Path.Combine(IsolatedStore.Folder, path));
        }
    }
}

namespace System.Windows.Ink
{
}

namespace System.Windows.Media.Animation
{
}

namespace Microsoft.Phone.Shell
{
}
