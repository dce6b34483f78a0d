/*
 * Supplies localized strings to bound views through a string indexer on a single shared instance.
 * Lookups use AppResources with the culture that is currently set. The culture starts from
 * SessionService.CurrentCulture and changes through SetCulture. SetCulture then broadcasts a
 * "language-changed" app message and raises a PropertyChanged event for all properties, so every
 * binding made through Translate reads its key again.
 */
using Aspire.Common.Resources.Localization;
using System.ComponentModel;
using System.Globalization;

namespace Aspire.Common.Services
{
    public class LanguageService : INotifyPropertyChanged
    {
        static LanguageService _instance = new LanguageService();

        public static LanguageService Instance => _instance;

        public event PropertyChangedEventHandler PropertyChanged;

        public string this[string resourceKey]
        {
            get
            {
                try
                {
                    // Returns the key itself when the resource is missing, empty, or the lookup
                    // throws, so an untranslated key shows up as its own name, never as a blank.
                    string result = AppResources.ResourceManager.GetString(resourceKey, AppResources.Culture) ?? "";
                    return string.IsNullOrEmpty(result) ? resourceKey : result;
                }
                catch
                {
                    return resourceKey;
                }
            }
        }

        LanguageService()
        {
            AppResources.Culture = new CultureInfo(SessionService.CurrentCulture);
        }

        public void SetCulture(CultureInfo culture)
        {
            AppResources.Culture = culture;

            //raise an event in the app to refresh everything
            AppMessagingService.Send(controlId: "LanguageService", messageType: "language-changed", messageData: new { });

            // Raise rebind to everything with the "this" indexer (which is all the localized elements).
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }

    public static class LanguageExtensions
    {
        /// <summary>
        /// Binds the property to the path "[key]" on the shared LanguageService, so the value comes
        /// from the indexer and refreshes when SetCulture fires. For example, key "Save" binds to
        /// path "[Save]".
        /// </summary>
        public static T Translate<T>(this T view, BindableProperty property, string key, BindingMode bindingMode = BindingMode.OneWay, string stringFormat = null, IValueConverter converter = null) where T : View
        {
            ((BindableObject)view).SetBinding(property, new Binding($"[{key}]", bindingMode, converter, null, stringFormat, LanguageService.Instance));
            return view;
        }
    }
}
