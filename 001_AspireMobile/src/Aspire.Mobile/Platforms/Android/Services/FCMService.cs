using Android.App;
using Android.Content;
using Firebase.Messaging;

namespace Aspire.Platforms.Android.Services;

[Service(Exported = true)]
[IntentFilter(["com.google.firebase.MESSAGING_EVENT"])]
public class FCMService : FirebaseMessagingService
{ 
	public override void OnMessageReceived (RemoteMessage message)
	{
		base.OnMessageReceived (message);

		ShowNotification (message.GetNotification (), message.Data);
	}


	void ShowNotification (RemoteMessage.Notification? notification, IDictionary<string,string> data)
	{
		//Create an intent that will navigate to the main activity
		Intent intent = new Intent (this, typeof(MainActivity));
		// ClearTop with SingleTop reuses a running MainActivity and hands it the new intent,
		// instead of stacking another copy.
		intent.SetFlags (ActivityFlags.ClearTop | ActivityFlags.SingleTop);
		data.TryGetValue ("Title", out var title);
		// Title and body come from the data keys "Title" and "Body", not from the notification
		// part; a missing key gives an empty string.
		var headerTxt = title ?? string.Empty;
		data.TryGetValue ("Body", out var body);
		var bodyTxt = body ?? string.Empty;
		data.TryGetValue ("ImageUrl", out var imageUrl);
		var dataString = "";

		// An empty payload leaves dataString as "" rather than "{}".
		if(data.Keys.Count > 0)
		{
			try
			{
				dataString = System.Text.Json.JsonSerializer.Serialize(data);
			}
			catch(Exception ex)
			{
				Aspire.Common.Utilities.AppLogger.LogError(nameof(FCMService), nameof(ShowNotification), ex);
			}
		}
		try
		{
			// A null result drops the message and no notification is shown. If the call throws,
			// the data-key title and body and the raw payload are kept.
			var appdata = Aspire.Common.Services.Device.NotificationHistoryService.CheckAnnouncements(dataString);
			if(appdata == null)
			{
				return;
			}
			headerTxt = appdata.Title;
			bodyTxt = appdata.Body;
			dataString = System.Text.Json.JsonSerializer.Serialize(appdata);
		}
		catch(Exception ex)
		{
			Aspire.Common.Utilities.AppLogger.LogError(nameof(FCMService), nameof(ShowNotification), ex);
		}
		// MainActivity reads the payload back under this key.
		intent.PutExtra (MainActivity.NOTIFICATION_EXTRAKEY, dataString);
		//Create a pendingintent that will recieve the message in the above intent
		//Pendingintent stores the intent and ActionType in the below case is Activity. Hence in the below code pending intent is calling activity
		PendingIntent pendingIntent = PendingIntent.GetActivity (global::Android.App.Application.Context, 0, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
		//Create Notification
		//We can give the notification to the OS(android) and the OS will display it to the user when a message comes in
		Notification notificationBuilder = new AndroidX.Core.App.NotificationCompat.Builder (this, MainActivity.NOTIFICATION_CHANNEL)
			.SetSmallIcon (global::Aspire.Resource.Drawable.Logo)
			.SetContentIntent (pendingIntent)
			.SetWhen (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds ())
			.SetContentTitle (headerTxt)
			.SetContentText (bodyTxt)
			.SetChannelId (MainActivity.NOTIFICATION_CHANNEL)
			.SetPriority (AndroidX.Core.App.NotificationCompat.PriorityHigh)
			.Build ();
		notificationBuilder.Flags = NotificationFlags.AutoCancel;
		//Finally, the fun part, go ahead and show the notification
		var notificationManager = (NotificationManager)global::Android.App.Application.Context.GetSystemService(global::Android.App.Application.NotificationService)!;
		// The fixed id makes each new notification replace the previous one instead of adding
		// another.
		notificationManager.Notify(MainActivity.NOTIFICATION_ID, notificationBuilder);
	}
}
