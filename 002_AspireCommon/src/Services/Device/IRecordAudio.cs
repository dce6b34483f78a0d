/*
 * Records audio, where StartRecord's file name defaults to empty and StopRecord returns a string.
 */
using Android.Media;
using Android.Widget;

namespace Aspire.Common.Services.Device
{
    public interface IRecordAudio
    {
        double CurrentDecibelReading();
        void StartRecord(string fileName = "");
        string StopRecord();
    }
}
