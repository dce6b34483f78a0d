/*
 * MAUI handler that hosts a NativeCameraPlatformView for a NativeCameraView and passes it the
 * Android context and the virtual view. Its mappers add nothing to the base view mappings, and the
 * platform view is disposed when the handler disconnects.
 */
using Aspire.Common.PlatformViews.Views;
using Microsoft.Maui.Handlers;
using CommunityToolkit.Maui;
using AndroidX.Camera.View;
using AndroidX.Camera.Core;
using Google.Common.Util.Concurrent;
using CommunityToolkit.Maui.Views;

namespace Aspire.Common.PlatformViews.Handlers;

public class NativeCameraHandler : ViewHandler<NativeCameraView, NativeCameraPlatformView>
{
    /// <summary>
    /// The empty mappers still go to the base constructor, so the standard view properties and
    /// commands apply.
    /// </summary>
    public static IPropertyMapper<NativeCameraView, NativeCameraHandler> PropertyMapper =
        new PropertyMapper<NativeCameraView, NativeCameraHandler>(ViewHandler.ViewMapper)
        {
        };
    
    public static CommandMapper<NativeCameraView, NativeCameraHandler> CommandMapper = new (ViewHandler.ViewCommandMapper)
    {
    };
    
    public NativeCameraHandler() : base(PropertyMapper, CommandMapper)
    {

    }

    protected override NativeCameraPlatformView CreatePlatformView()
    {
        return new NativeCameraPlatformView(Context!, base.VirtualView);
    }

    protected override void ConnectHandler(NativeCameraPlatformView platformView)
    {
        base.ConnectHandler(platformView);
    }

    protected override void DisconnectHandler(NativeCameraPlatformView platformView)
    {
        platformView.Dispose();
        base.DisconnectHandler(platformView);
    }
}
