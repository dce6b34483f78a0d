/*
 * Records 16 kHz mono 16-bit microphone audio to a WAV file in the app data folder. StartRecord
 * opens an AudioRecord and starts a Java thread that reads blocks of samples, tracks each block's
 * peak amplitude and keeps all bytes in memory behind a 44-byte header. StopRecord clears the flag
 * and joins that thread, which then patches the header lengths and writes the whole file at once.
 * The recorder is stopped and released only after the join. CurrentMaxAmplitude is written by the
 * recording thread and read by callers on other threads.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Microsoft.Maui;
using Android.Hardware;
using Android.Graphics;
using Android.Views;
using Android.Hardware.Lights;
using Color = Microsoft.Maui.Graphics.Color;
using Microsoft.Maui.Handlers;
using Java.Util;
using static Android.Provider.MediaStore;
using Android.Media;
using Android.OS;
using AndroidX.Camera.Core;
using Java.Util.Concurrent;
using Android.Hardware.Camera2;
using Android.Content.Res;
using CameraFacing = Android.Hardware.Camera2.CameraFacing;
using Microsoft.Maui.Media;
using Android.Provider;
using AndroidX.Camera.View;
using AndroidX.Core.Content;
using AndroidX.Lifecycle;
using AndroidX.AppCompat.App;
using Google.Common.Util.Concurrent;
using AndroidX.Camera.Lifecycle;
using static AndroidX.Camera.Core.ImageAnalysis;
using Android.Renderscripts;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Android.Views.Animations;
using Android.OS.Strictmode;
using AndroidX.Core.App;
using CommunityToolkit.Maui.Core;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using Microsoft.Maui.ApplicationModel;
using AndroidX.Camera.Video;
using AndroidX.Core.Util;
using File = Java.IO.File;
using OutputStreamWriter = Java.IO.OutputStreamWriter;
using System.Text.Json;
using IOException = System.IO.IOException;
using Console = System.Console;
using CompressFormat = Android.Graphics.Bitmap.CompressFormat;
using Message = Android.OS.Message;
using Boolean = System.Boolean;
using ContentValues = Android.Content.ContentValues;
using SurfaceView = Android.Views.SurfaceView;
using Uri = Android.Net.Uri;

namespace Aspire.Common.PlatformViews.Handlers;

public class WavRecorder : Aspire.Common.Services.Device.IRecordAudio
{
    /// <summary>
    /// Set by StartRecord and kept after StopRecord, so callers can still find the last file.
    /// </summary>
    public string FileName = string.Empty;
    public string SavePath = string.Empty;
	private const double kMaxAmplitude = 32767.0;
	private const int RECORDER_SAMPLE_RATE = 16000;
	private const ChannelIn RECORDER_CHANNELS = ChannelIn.Mono;
	private const Android.Media.Encoding RECORDER_AUDIO_ENCODING = Android.Media.Encoding.Pcm16bit;
	private const short kBitsPerSample = 16;
	private const short kNumberChannels = 1;
	/// <summary>
	/// For these settings this is 32000 bytes per second: 16000 samples times 16 bits, divided by
	/// 8, times one channel.
	/// </summary>
	private const int kByteRate = RECORDER_SAMPLE_RATE * kBitsPerSample / 8 * kNumberChannels;

	private const int BufferElements2Rec = 1024;
	AudioRecord? recorder = null;
	
	bool isRecording = false;
	Java.Lang.Thread? recordingThread = null;
	
	/// <summary>
	/// Peak absolute sample of the most recent block, from 0 to 32768; it is not reset when
	/// recording stops.
	/// </summary>
	public int CurrentMaxAmplitude = 0;

	/// <summary>
	/// Decibels relative to full scale: 32767 gives 0, about 3277 gives about -20, and 0 gives
	/// negative infinity.
	/// </summary>
	public double CurrentDecibelReading()
	{
		return 20.0 * Math.Log10(CurrentMaxAmplitude / kMaxAmplitude);
	}
	
	public void StartRecord(string fileName = "")
	{
		// fileName is a base name; "take1" becomes take1.wav in AppDataDirectory.
		FileName = $"{fileName}.wav";
		SavePath = System.IO.Path.Combine(FileSystem.AppDataDirectory, FileName);
		if (System.IO.File.Exists(SavePath))
		{
			System.IO.File.Delete(SavePath);
		}

		// The buffer size argument is in bytes: 1024 elements times 2 bytes holds one block of
		// 16-bit samples.
		recorder = new AudioRecord(Android.Media.AudioSource.Mic, RECORDER_SAMPLE_RATE,
			RECORDER_CHANNELS, RECORDER_AUDIO_ENCODING, BufferElements2Rec * 2);

		recorder.StartRecording();
		// isRecording must be true before the thread starts, or its loop would exit at once and
		// write a header-only file.
		isRecording = true;

		recordingThread = new Java.Lang.Thread(() => WriteAudioDataToFile(SavePath));
		recordingThread.Start();
	}
	
	public string StopRecord()
	{
		if (recorder != null)
		{
			// The flag is cleared and the thread joined before Stop and Release, because the loop
			// is still calling Read on this recorder; the join also means the file is on disk when
			// this returns.
			isRecording = false;
			recordingThread?.Join();

			recorder.Stop();
			recorder.Release();

			recordingThread = null;
			recorder = null;
		}
		
		// Returns the last path even when nothing was recording.
		return SavePath;
	}

	//converts the 16-bit "shorts" to an array of bytes
	private byte[] ShortToByte(short[] sData)
	{
		int shortArrsize = sData.Length;
		byte[] bytes = new byte[shortArrsize * 2];
		
		for (int i = 0; i < shortArrsize; i++)
		{
			// The low byte comes first, as WAV data is little-endian: 0x1234 becomes 0x34 then
			// 0x12, and -2 becomes 0xFE then 0xFF because the shift keeps the sign.
			bytes[i * 2] = (byte) (sData[i] & 0x00FF);
			bytes[(i * 2)+1] = (byte) (sData[i] >> 8);
			// The source block is zeroed as it is copied, so a short read leaves zeros rather than
			// the previous block's samples.
			sData[i] = 0;
		}
		
		return bytes;
	}

	private void WriteAudioDataToFile(string path)
	{
		short[] sData = new short[BufferElements2Rec];

		FileStream? os = null;
		try
		{
			// If the file cannot be created, recording still runs but nothing is written, because
			// os stays null.
			os = new FileStream(path, FileMode.Create);
		}
		catch (FileNotFoundException ex)
		{
			AppLogger.LogError(nameof(WavRecorder), nameof(WriteAudioDataToFile), ex);
		}

		// All audio is held in memory until stop; at 32000 bytes per second, one minute is about
		// 1.92 MB.
		var data = new List<byte>(WavFileHeader());

		// The flag is checked after each block, so StopRecord waits for at most one 1024-sample
		// Read, about 64 ms at 16 kHz.
		while (isRecording)
		{
			// gets the voice output from microphone
			recorder?.Read(sData, 0, BufferElements2Rec);
			
			try
			{
				//we are getting the max amplitude value in a block of time, not avg out the soundpressure in a block of time
				int maxSecBlockAmp = 0;
				for (int i = 0; i < sData.Length; i++)
				{
					int sDataAbsVal = Math.Abs((int) sData[i]);
					if (sDataAbsVal > maxSecBlockAmp)
					{
						maxSecBlockAmp = sDataAbsVal;
					}
				}
				this.CurrentMaxAmplitude = maxSecBlockAmp;

				//converts 16bit shorts to bytes
				byte[] bData = ShortToByte(sData);

				data.AddRange(bData);
			}
			catch (IOException e)
			{
				AppLogger.LogError(nameof(WavRecorder), nameof(WriteAudioDataToFile), e);
			}
		}


		// The header sizes can only be filled in once the final length is known.
		UpdateHeaderInformation(data);

		os?.Write(data.ToArray(), 0, data.Count);
		
		try
		{
			os?.Close();
		}
		catch (IOException e)
		{
			AppLogger.LogError(nameof(WavRecorder), nameof(WriteAudioDataToFile), e);
		}
	}

	//one time wav file header
	private byte[] WavFileHeader()
	{
		// A fixed 44-byte header whose zeroed length bytes at offsets 4-7 and 40-43 are filled in
		// by UpdateHeaderInformation.
		return new byte[]
		{
			0x52, 0x49, 0x46, 0x46, 0x00, 0x00, 0x00, 0x00, // Placeholder for file size
			0x57, 0x41, 0x56, 0x45, 0x66, 0x6d, 0x74, 0x20,
			0x10, 0x00, 0x00, 0x00, 0x01, 0x00, 0x01, 0x00,
			0x80, 0x3e, 0x00, 0x00, 0x00, 0x7d, 0x00, 0x00, // 16000
			0x02, 0x00, 0x10, 0x00, 0x64, 0x61, 0x74, 0x61,
			0x00, 0x00, 0x00, 0x00
		};
	}

	//at end of loop, fix the wav header
	private void UpdateHeaderInformation(List<byte> data)
	{
		// For one second of audio, data holds 44 + 32000 = 32044 bytes, so offsets 4-7 get 32044
		// and offsets 40-43 get 32000, each written low byte first.
		var audioByteLength = data.Count;
		var audioLengthInBytes = audioByteLength - 44; //hacky way to subtract byte length

		//update whole file size.
		data[4] = (byte) (audioByteLength & 0xFF);
		data[5] = (byte) ((audioByteLength >> 8) & 0xFF);
		data[6] = (byte) ((audioByteLength >> 16) & 0xFF);
		data[7] = (byte) ((audioByteLength >> 24) & 0xFF);
		
		
		data[40] = (byte) (audioLengthInBytes & 0xFF);
		data[41] = (byte) ((audioLengthInBytes >> 8) & 0xFF);
		data[42] = (byte) ((audioLengthInBytes >> 16) & 0xFF);
		data[43] = (byte) ((audioLengthInBytes >> 24) & 0xFF);
	}
}
