// Stand-in for Microsoft.Maui.ApplicationModel.Permissions and PermissionStatus (MAUI Essentials): asking for a
// permission asks the person at the screen; the answer is kept for the run, and checking reads it.
namespace Microsoft.Maui.ApplicationModel;

public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted, Limited }

public static class Permissions
{
    static readonly Dictionary<Type, PermissionStatus> Answers = new();

    public abstract class BasePermission
    {
        public abstract string Name { get; }
    }

    public class Camera : BasePermission { public override string Name => "camera"; }

    public class Microphone : BasePermission { public override string Name => "microphone"; }

    public class StorageRead : BasePermission { public override string Name => "storage (read)"; }

    public class StorageWrite : BasePermission { public override string Name => "storage (write)"; }

    public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
    {
        // A permission that has not been asked for in this run gives Unknown in this stub, unlike
        // MAUI, which reads the status the platform has kept.
        lock (Answers)
            return Task.FromResult(Answers.TryGetValue(typeof(TPermission), out var status) ? status : PermissionStatus.Unknown);
    }

    public static async Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
    {
        var known = await CheckStatusAsync<TPermission>();
        if (known == PermissionStatus.Granted)
            return known;
        var answer = await Screen.Ask($"Allow the app to use the {new TPermission().Name}?", null, ["Allow", "Deny"]);
        var status = answer == "Allow" ? PermissionStatus.Granted : PermissionStatus.Denied;
        lock (Answers)
            Answers[typeof(TPermission)] = status;
        return status;
    }
}
