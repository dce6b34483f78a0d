/*
 * Wraps an Action as a Play services completion listener, running it whatever the task's outcome.
 */
using System;

namespace Aspire.Common.PlatformViews.Views;

public class ScanComplete(Action Complete) : Java.Lang.Object, Android.Gms.Tasks.IOnCompleteListener
{
	private readonly Action Complete = Complete;
	public void OnComplete(Android.Gms.Tasks.Task task)
	{
		this.Complete?.Invoke();
	}
}
