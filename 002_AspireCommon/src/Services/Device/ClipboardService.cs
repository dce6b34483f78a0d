/*
 * Reads and writes the Android system clipboard through the ClipboardManager of the current MAUI
 * activity, and tests whether the clipboard text parses as a URI. Each method looks the service up
 * again on every call. With no current activity or no clipboard manager, reads give false or an
 * empty string and SetText does nothing.
 */
using Android.Content;
namespace Aspire.Common.Services.Device
{
    
    public static class ClipboardService
    {
        public static bool HasUrl()
        {
            bool hasUrl = false;
            string text = GetText();
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    // The Uri constructor throws when the text cannot be parsed, and the empty
                    // catch then leaves hasUrl false.
                    _ = new Uri(text);
                    hasUrl = true;
                }
                catch
                {
                }
            }
            return hasUrl;
        }
        public static bool HasText()
        {

            return ((Context)Microsoft.Maui.ApplicationModel.Platform.CurrentActivity)?.GetSystemService(Context.ClipboardService)
                is ClipboardManager clipboard && clipboard.HasText;
        }
        public static string GetText()
        {            
            return ((Context)Microsoft.Maui.ApplicationModel.Platform.CurrentActivity)?.GetSystemService(Context.ClipboardService)
                is ClipboardManager clipboard ? clipboard.Text ?? "" : "";
        }

        public static void SetText(string text)
        {
            if (((Context)Microsoft.Maui.ApplicationModel.Platform.CurrentActivity)?.GetSystemService(Context.ClipboardService)
                is ClipboardManager clipboard)
            {
                clipboard.Text = text;
            }
                
        }


    }
 }
