using Microsoft.Maui.Controls.PlatformConfiguration;
using System;

namespace Aspire.Common.Services.Device
{
    /// <summary>
    /// Reads the device to get the keyboard's visualization parameters
    /// </summary>
    public interface IKeyboardService
    {
        /// <summary>
        /// KeyboardHeightDidChange event
        /// </summary>
        event EventHandler<KeyboardServiceEventArgs> KeyboardHeightDidChange;

        /// <summary>
        /// Prepares the class to suscribe to the the interface's related events
        /// </summary> 
        void Prepare();

        /// <summary>
        /// Ends the class clearing the attributes and unsubscribing the events
        /// </summary> 
        void End();
    }
}
