using Microsoft.Maui.Controls.PlatformConfiguration;
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using static Android.Views.InputMethods.InputMethodManager;
using Window = Android.Views.Window;

#if __ANDROID__ || __MACCATALYST__
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Activity = Android.App.Activity;
#endif
#if IOS
using UIKit;
#endif
namespace Aspire.Common.Helpers
{
    public static class KeyboardHelper
    {
        public static void HideKeyboard()
        {
#if IOS

            UIApplication.SharedApplication.KeyWindow.RootViewController.View.EndEditing(true);

#elif __ANDROID__ || __MACCATALYST__

            if (Platform.AppContext.GetSystemService(Context.InputMethodService) is Android.Views.InputMethods.InputMethodManager inputMethodManager)
            {
                var activity = Platform.CurrentActivity;
                var token = activity?.CurrentFocus?.WindowToken;
                inputMethodManager.HideSoftInputFromWindow(token, Android.Views.InputMethods.HideSoftInputFlags.None);

                if (activity == null) return;
                activity.Window?.DecorView.ClearFocus();
            }
#endif
        }
    }
}
