/*
 * Shows one shared status popup on top of a page's layout grid, picking a Lottie file and repeat
 * count for each kind of status. A single manager instance owns one IndicatorPopup and remembers,
 * through a weak reference, the page it was last shown on. Each Show call first dismisses the
 * popup from the previous page, then records the new page and adds the popup there. Both steps run
 * through the main thread. The extension methods let a page call these directly by wrapping itself
 * in a weak reference.
 */
using CommunityToolkit.Maui.Markup;

namespace Aspire.Common.Components
{
    public class StatusIndicatorManager : IStatusIndicatorManager
    {
        /// <summary>
        /// Shared instance used by the extension methods below, so every page goes through the same
        /// popup.
        /// </summary>
        public static StatusIndicatorManager Current = new StatusIndicatorManager();

        /// <summary>
        /// Weak so the manager does not keep a closed page alive. If the page has been collected,
        /// no add or remove happens.
        /// </summary>
        WeakReference<IStatusReadyPage>? _currentPage;
        IndicatorPopup _currentPopup;

        public StatusIndicatorManager()
        {
            _currentPopup = new();
        }

        public void ShowLoadingWithStatus(WeakReference<IStatusReadyPage> currentPage, string status)
        {
            Dismiss();
            _currentPage = currentPage;
            // Loading passes no repeat count and keeps the -1 default, while the other kinds pass
            // 1 or 2.
            ShowPopup("loading_animated.json", status);
        }

        public void ShowCompletedWithStatus(WeakReference<IStatusReadyPage> currentPage, string status)
        {
            Dismiss();
            _currentPage = currentPage;
            ShowPopup("checkmark2_animated.json", status, 1);
        }

        public void ShowErrorWithStatus(WeakReference<IStatusReadyPage> currentPage, string status)
        {
            Dismiss();
            _currentPage = currentPage;
            ShowPopup("x_mark_animated.json", status, 1);
        }

        public void ShowRotateWithStatus(WeakReference<IStatusReadyPage> currentPage, string status)
        {
            Dismiss();
            _currentPage = currentPage;
            ShowPopup("rotate_device_animated.json", status, 2);
        }

        public void ShowHandwaveWithStatus(WeakReference<IStatusReadyPage> currentPage, string status)
        {
            Dismiss();
            _currentPage = currentPage;
            ShowPopup("handwave_animated.json", status, 2);
        }

        public void Dismiss()
        {
            // Captured before queuing because callers overwrite _currentPage right after calling
            // Dismiss, and the queued removal must target the page the popup was on.
            // MainThread.BeginInvokeOnMainThread runs the action at once when already on the main
            // thread and posts it otherwise.
            var shownOnPage = _currentPage;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (_currentPopup != null)
                {
                    if (shownOnPage != null && shownOnPage.TryGetTarget(out var page))
                    {
                        page.PageLayout.Children.Remove(_currentPopup);
                        // Set here rather than waiting for Unloaded, so the next ShowPopup sees
                        // the popup as free and adds it to the new page.
                        _currentPopup.IsShown = false;
                    }
                }
            });
        }

        private void ShowPopup(string lottieFileSource, string status, int repeatCount = -1)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Skips the add while the popup is still attached, so it is never added twice and
                // only its content is updated.
                if (!_currentPopup.IsShown)
                {
                    if (_currentPage != null && _currentPage.TryGetTarget(out var page))
                    {
                        page.PageLayout.Children.Add(_currentPopup
                            .Row(0)
                            .RowSpan(Math.Max(1, page.PageLayout.RowDefinitions.Count))
                            .ZIndex(100));
                    }
                }

                // Each assignment that changes a value triggers the popup's relayout. Assigning an
                // equal value raises no change.
                _currentPopup.Lottie = lottieFileSource;
                _currentPopup.Status = status;
                _currentPopup.RepeatCount = repeatCount;
            });
        }
    }

    public static class BasePageExtensions
    {
        public static void ShowLoadingWithStatus(this IStatusReadyPage page, string status)
        {
            // The weak reference keeps the manager from extending the page's lifetime.
            var weakReference = new WeakReference<IStatusReadyPage>(page);
            StatusIndicatorManager.Current.ShowLoadingWithStatus(weakReference, status);
        }

        public static void ShowCompletedWithStatus(this IStatusReadyPage page, string status)
        {
            var weakReference = new WeakReference<IStatusReadyPage>(page);
            StatusIndicatorManager.Current.ShowCompletedWithStatus(weakReference, status);
        }

        public static void ShowErrorWithStatus(this IStatusReadyPage page, string status)
        {
            var weakReference = new WeakReference<IStatusReadyPage>(page);
            StatusIndicatorManager.Current.ShowErrorWithStatus(weakReference, status);
        }

        public static void ShowRotateWithStatus(this IStatusReadyPage page, string status)
        {
            var weakReference = new WeakReference<IStatusReadyPage>(page);
            StatusIndicatorManager.Current.ShowRotateWithStatus(weakReference, status);
        }

        public static void ShowHandwaveWithStatus(this IStatusReadyPage page, string status)
        {
            var weakReference = new WeakReference<IStatusReadyPage>(page);
            StatusIndicatorManager.Current.ShowHandwaveWithStatus(weakReference, status);

        }

        /// <summary>
        /// Does not use page. It dismisses the popup from whichever page last showed it.
        /// </summary>
        public static void DismissStatus(this IStatusReadyPage page)
        {
            StatusIndicatorManager.Current.Dismiss();
        }
    }
}
