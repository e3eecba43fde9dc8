// Stand-in for the phone's Microsoft.Phone.InteropServices.ComBridge, which registers a native
// COM DLL shipped with the app so that its classes can be created.
namespace Microsoft.Phone.InteropServices
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;

    public static class ComBridge
    {
        /// <summary>Fails as the phone does, with HRESULT_FROM_WIN32(ERROR_MOD_NOT_FOUND), when the DLL is not beside the app.</summary>
        public static void RegisterComDll(string componentDll, Guid clsid)
        {
            if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, componentDll)))
            {
                throw new COMException(componentDll + " not found for class " + clsid.ToString("B") + ".", unchecked((int)0x8007007E));
            }
        }
    }
}
