/*
 * Shows a status indicator on a page in one of five kinds, each with a status text, and removes it
 * with Dismiss. The page is passed as WeakReference<IStatusReadyPage>, so the target may already
 * be collected and must be checked before use.
 */
using System;

namespace Aspire.Common.Components
{
    public interface IStatusIndicatorManager
    {
        void ShowLoadingWithStatus(WeakReference<IStatusReadyPage> currentPage, string status);
        void ShowCompletedWithStatus(WeakReference<IStatusReadyPage> currentPage, string status);
        void ShowErrorWithStatus(WeakReference<IStatusReadyPage> currentPage, string status);
        void ShowRotateWithStatus(WeakReference<IStatusReadyPage> currentPage, string status);
        void ShowHandwaveWithStatus(WeakReference<IStatusReadyPage> currentPage, string status);
        void Dismiss();
    }
}
