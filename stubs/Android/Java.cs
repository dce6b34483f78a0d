// Stand-in for the Java side of Mono.Android (Java.Lang, Java.IO, Java.Util, Java.Util.Concurrent, Java.Interop's
// Export) and Android.Runtime: the Java objects, threads and executors the Android files use, as plain .NET.
using System.Collections;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        /// <summary>
        /// Does nothing here, unlike Mono.Android, where disposing releases the object's Java
        /// reference.
        /// </summary>
        public virtual void Dispose() { }
        public static implicit operator Object(string value) => new String(value);
    }

    public sealed class String(string value) : Object
    {
        public override string ToString() => value;
    }

    public sealed class Boolean(bool value) : Object
    {
        public static explicit operator bool(Boolean value) => value.booleanValue;
        readonly bool booleanValue = value;
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public interface IRunnable { void Run(); }

    public class Thread : Object
    {
        readonly System.Threading.Thread thread;
        public Thread(Action run) => thread = new System.Threading.Thread(() => run()) { IsBackground = true };
        public void Start() => thread.Start();
        public void Join() => thread.Join();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        /// <summary>
        /// GetFullPath folds "." and ".." segments away, which Java's getAbsolutePath leaves in
        /// place.
        /// </summary>
        public File(string path) => AbsolutePath = System.IO.Path.GetFullPath(path);
        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }
        public string AbsolutePath { get; }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public static Locale Default { get; } = new(System.Globalization.CultureInfo.CurrentCulture.Name);
        readonly string tag;
        Locale(string tag) => this.tag = tag;
        /// <summary>
        /// Gives the .NET culture name, such as en-US, where Java's Locale.toString gives en_US.
        /// </summary>
        public override string ToString() => tag;
    }
}

namespace Java.Util.Concurrent
{
    using Java.Lang;

    public interface IExecutor { void Execute(IRunnable command); }

    public interface IExecutorService : IExecutor, IDisposable { void Shutdown(); }

    public static class Executors
    {
        public static IExecutorService NewSingleThreadExecutor() => new SingleThreadExecutor();

        // One worker thread that runs the commands in order.
        sealed class SingleThreadExecutor : Object, IExecutorService
        {
            readonly System.Collections.Concurrent.BlockingCollection<IRunnable> queue = new();
            public SingleThreadExecutor() => new System.Threading.Thread(() =>
            {
                foreach (var command in queue.GetConsumingEnumerable())
                {
                    try { command.Run(); } catch (System.Exception) { }
                }
            }) { IsBackground = true }.Start();
            /// <summary>
            /// A command given after Shutdown is dropped silently here; Java's executor throws
            /// RejectedExecutionException instead.
            /// </summary>
            public void Execute(IRunnable command) { if (!queue.IsAddingCompleted) queue.Add(command); }
            public void Shutdown() => queue.CompleteAdding();
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public class JavaList : Java.Lang.Object, IEnumerable
    {
        readonly List<object?> items = new();
        public JavaList() { }
        public JavaList(IEnumerable items) { foreach (var item in items) this.items.Add(item); }
        public int Count => items.Count;
        public object? this[int index] => items[index];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}

namespace Java.Interop
{
    /// <summary>Names the Java method a .NET method is exported as (the name a page's script calls).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute(string name) : Attribute
    {
        public string Name => name;
    }
}
