// Stand-in for UnityEngine's Android interop (AndroidJavaObject, AndroidJavaProxy) and UnityEngine.Android permissions.
// There is no Android here: no Java object is made, no callback ever arrives, and no permission is granted
// (HasUserAuthorizedPermission answers false; RequestUserPermission does nothing).
namespace UnityEngine
{
    public class AndroidJavaObject { }

    public class AndroidJavaProxy
    {
        public readonly string javaInterfaceName;

        public AndroidJavaProxy(string javaInterface) { javaInterfaceName = javaInterface; }
    }
}

namespace UnityEngine.Android
{
    public struct Permission
    {
        public const string Camera = "android.permission.CAMERA";

        public static bool HasUserAuthorizedPermission(string permission) => false;
        public static void RequestUserPermission(string permission) { }
    }

    public class PermissionCallbacks { }
}
