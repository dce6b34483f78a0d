/*
 * MAUI handler that hosts a QRScannerPlatformView for a QRScannerView. The platform view's
 * constructor wires the scanning actions and starts the permission and camera flow, so creating
 * the view starts scanning.
 */
using Android.Content;
using Microsoft.Maui.Handlers;
using Aspire.Common.PlatformViews.Views;

namespace Aspire.Common.PlatformViews.Handlers;

public class QRScannerHandler : ViewHandler<QRScannerView, QRScannerPlatformView>
{
    public static IPropertyMapper<QRScannerView, QRScannerHandler> PropertyMapper =
        new PropertyMapper<QRScannerView, QRScannerHandler>(ViewHandler.ViewMapper)
        {
        };
    
    public static CommandMapper<QRScannerView, QRScannerHandler> CommandMapper = new (ViewHandler.ViewCommandMapper)
    {
    };
    
    public QRScannerHandler() : base(PropertyMapper, CommandMapper)
    {

    }

    protected override QRScannerPlatformView CreatePlatformView()
    {
        // Building the platform view starts the permission request, and the camera is set up only
        // if permission is granted.
        return new QRScannerPlatformView(Context!, base.VirtualView);
    }

    protected override void ConnectHandler(QRScannerPlatformView platformView)
    {
        base.ConnectHandler(platformView);
    }

    protected override void DisconnectHandler(QRScannerPlatformView platformView)
    {
        platformView.Dispose();
        base.DisconnectHandler(platformView);
    }
}
