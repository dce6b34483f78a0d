/*
 * Adapts a Google Play services task success callback to a C# action; it casts the result to
 * JavaList and skips a null result.
 */
using System;
using Android.Media;
using Android.Graphics;
using Android.Runtime;
using Android.Widget;
using AndroidX.Camera.Core;
using Java.Lang;
using Xamarin.Google.MLKit.Vision.BarCode;
using Xamarin.Google.MLKit.Vision.Common;
using IOException = System.IO.IOException;
using Aspire.Common.Utilities;


namespace Aspire.Common.PlatformViews.Views;

public class ScanSuccess(Action<JavaList> Success) : Java.Lang.Object, Android.Gms.Tasks.IOnSuccessListener
{
	private readonly Action<JavaList> Success = Success;
	public void OnSuccess(Java.Lang.Object? result)
	{
		if (result != null)
		{
			this.Success?.Invoke((JavaList)result);
		}
	}
}
