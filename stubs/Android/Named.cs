// Stand-in for the Android types and namespaces that the Android files name in a using directive or alias
// but never call: present so those directives resolve, with no members.
namespace Android.Provider { public static class MediaStore { } }
namespace Android.Renderscripts { public class RenderScript : Java.Lang.Object { } }
namespace Android.Hardware.Lights { public class Light : Java.Lang.Object { } }
namespace Android.Hardware.Camera2 { public enum CameraFacing { Front = 0, Back = 1 } }
namespace Android.OS { public class Message : Java.Lang.Object { } }
namespace Android.OS.Strictmode { public class Violation : Java.Lang.Throwable { } }
namespace Android.Views.Animations { public class Animation : Java.Lang.Object { } }
namespace Java.IO { public class OutputStreamWriter : Java.Lang.Object { } }
namespace Java.Interop { public static class JavaObjectExtensions { } }
namespace Java.Util.Functions { public interface IConsumer { } }
namespace Java.Util.Concurrent.Atomic { public class AtomicBoolean : Java.Lang.Object { } }
namespace Javax.Net.Ssl { public class SSLContext : Java.Lang.Object { } }
namespace AndroidX.Activity.Result { public class ActivityResult : Java.Lang.Object { } }
namespace AndroidX.AppCompat.Content.Res { public static class AppCompatResources { } }
namespace AndroidX.Core.Graphics { public static class BitmapCompat { } }
