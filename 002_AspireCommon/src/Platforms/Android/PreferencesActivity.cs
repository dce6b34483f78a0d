/*
 * Android settings-screen activity that shows the app's log text and a button to share it. The
 * intent filter for the application-preferences action lets the system open it from the app's
 * settings entry. NoHistory keeps it off the back stack once the user leaves. The layout is built
 * in code, and the logs are reloaded on every resume.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using static Aspire.Common.Services.LanguageService;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics;
using Aspire.Common.Platforms.Android;
using Aspire.Common.Services;
using Aspire.Common.Services.Device;
using Aspire.Common.Utilities;
using Aspire.Plugin.Utilities;
using Aspire.Plugin.Views;
using CommunityToolkit.Maui;
using Firebase;
using Firebase.Messaging;
using Java.Lang;
using Java.Util.Functions;
using Plugin.Fingerprint;
using ActivityResult = AndroidX.Activity.Result.ActivityResult;
using Application = Android.App.Application;
using AspireCommon = Aspire.Common;
using Button = Android.Widget.Button;
using Color = Android.Graphics.Color;
using Exception = System.Exception;
using Math = System.Math;
using String = System.String;
using Uri = Android.Net.Uri;
using View = Android.Views.View;

namespace Aspire.Common.Platforms.Android
{
    /// <summary>
    /// Locked to portrait and declared to handle the listed configuration changes itself, so
    /// orientation, size or density changes do not recreate it; SingleInstance gives it its own
    /// task.
    /// </summary>
    [Activity(Theme = "@style/Theme.AppCompat", NoHistory = true, Exported = true, HardwareAccelerated = true, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.UiMode | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize | ConfigChanges.Density, LaunchMode = LaunchMode.SingleInstance)]
    [IntentFilter([Intent.ActionApplicationPreferences], Categories = [Intent.CategoryDefault])]
    
   
    public class PreferencesActivity : AppCompatActivity
    {
        RelativeLayout? _ContentLayout;
        TextView? _LogsDisplay;
        Button? _ShareLogsButton;
        
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            _ContentLayout = new RelativeLayout(this);
            Title = LanguageService.Instance["Aspire Logs"];
            
            _LogsDisplay = new TextView(this);
            // The button gets a generated id so that the layout rule placing the log text above it
            // can refer to it.
            _ShareLogsButton = new Button(this) { Id = View.GenerateViewId() };
            _ShareLogsButton.Text = LanguageService.Instance["Share Logs"];
            _ShareLogsButton.SetOnClickListener(new ClickListener(() => {
                // The share task is started and discarded, so the click returns at once.
                _ = AppLogger.ShareLogs(false);
            }));
            
            // add views
            var topLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            // The log text is pinned to the top of the screen and the button to the bottom.
            topLayoutParams.AddRule(LayoutRules.AlignParentTop);
            _ContentLayout.AddView(_LogsDisplay, topLayoutParams);
            
            var bottomLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            topLayoutParams.AddRule(LayoutRules.Above, _ShareLogsButton.Id); // the logs end where the button starts
            bottomLayoutParams.AddRule(LayoutRules.AlignParentBottom);
            _ContentLayout.AddView(_ShareLogsButton, bottomLayoutParams);
            
            AddContentView(_ContentLayout, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            // Logs load here and again in OnResume, which follows OnCreate, so a first launch
            // reads them twice.
            FetchLogs();
        }

        protected override void OnResume()
        {
            base.OnResume();
            FetchLogs();
        }

        async void FetchLogs()
        {
            // Skips loading if called before OnCreate has created the text view.
            if(_LogsDisplay == null) return;
            _LogsDisplay.Text = await AppLogger.GetLogs();
        }
    }
    
    /// <summary>
    /// Adapts a .NET action to Android's click listener interface; a null action makes clicks do
    /// nothing.
    /// </summary>
    internal class ClickListener : Java.Lang.Object, View.IOnClickListener
    {
        private readonly Action? onClick;

        public ClickListener(Action? onClick)
        {
            this.onClick = onClick;
        }

        public void OnClick(View? v)
        {
            onClick?.Invoke();
        }
    }
}
