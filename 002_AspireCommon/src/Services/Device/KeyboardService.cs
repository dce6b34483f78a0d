/*
 * Android keyboard service whose Prepare and End hooks do nothing and which never raises
 * KeyboardHeightDidChange. Its event args start every measurement at -1.
 */
using System;
namespace Aspire.Common.Services.Device
{
    public class KeyboardService : global::Java.Lang.Object, IKeyboardService
    {
        public event EventHandler<KeyboardServiceEventArgs> KeyboardHeightDidChange;   
        
        public void End()
        {
        }

        public void Prepare()
        {
        }
    }
    public class KeyboardServiceEventArgs : EventArgs
    {
        public float KeyboardHeight { get; set; } = -1;
        public float KeyboardY { get; set; } = -1;
        public float OverlapDistance { get; set; } = -1;
    }
}
