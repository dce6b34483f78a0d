// Stand-in for Mono.Android's media and speech (Android.Media, Android.Speech): the microphone hears the 16-bit PCM
// WAV file that the setting ASPIRE_MICROPHONE_WAV names, once from the start of each recording, then silence (unset:
// silence); AudioRecord delivers that sound as PCM as time passes, MediaRecorder gives its level and writes an MP4
// container of the recording's length with no media; MediaPlayer plays a file for its length (read from its WAV or
// MP4 header) as time passes; the speech recogniser hears what SpeechRecognizer.Speech (stand-in plumbing, connected
// to the person) returns.
using System.Diagnostics;
using Android.Content;
using Android.OS;

namespace Android.Media
{
    public enum AudioSource { Mic = 1 }
    public enum ChannelIn { Mono = 16 }
    public enum Encoding { Pcm16bit = 2 }
    public enum OutputFormat { Mpeg4 = 2 }
    public enum AudioEncoder { Aac = 3 }
    public enum Stream { Music = 3 }
    public enum AudioContentType { Music = 2 }

    /// <summary>A camera frame.</summary>
    public class Image : Java.Lang.Object
    {
        internal readonly SkiaSharp.SKBitmap Pixels;
        internal Image(SkiaSharp.SKBitmap pixels) => Pixels = pixels;
    }

    /// <summary>The microphone's sound: the setting's WAV file as mono samples at the rate asked for; none when unset.</summary>
    internal static class Microphone
    {
        public static short[] Sound(int sampleRate)
        {
            var path = Environment.GetEnvironmentVariable("ASPIRE_MICROPHONE_WAV");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return [];
            var wav = File.ReadAllBytes(path);
            int channels = 1, rate = sampleRate;
            for (int at = 12, size; at + 8 <= wav.Length; at += 8 + size + (size & 1))
            {
                size = (int)Math.Min(BitConverter.ToUInt32(wav, at + 4), (uint)(wav.Length - at - 8));
                var chunk = System.Text.Encoding.ASCII.GetString(wav, at, 4);
                if (chunk == "fmt ") { channels = BitConverter.ToInt16(wav, at + 10); rate = BitConverter.ToInt32(wav, at + 12); }
                if (chunk != "data") continue;
                var sound = new short[(long)size / (2 * channels) * sampleRate / rate];
                for (var i = 0; i < sound.Length; i++)
                {
                    var frame = at + 8 + (int)((long)i * rate / sampleRate) * 2 * channels;
                    var sum = 0;
                    for (var channel = 0; channel < channels; channel++) sum += BitConverter.ToInt16(wav, frame + 2 * channel);
                    sound[i] = (short)(sum / channels);
                }
                return sound;
            }
            return [];
        }
    }

    /// <summary>The microphone as PCM, delivered in real time.</summary>
    public class AudioRecord : Java.Lang.Object
    {
        readonly int sampleRate;
        short[] sound = [];
        int heard;
        bool recording;
        /// <summary>
        /// Only the sample rate is kept; source, channel, encoding and buffer size are ignored and
        /// never checked, unlike Android, where they shape the data and a bad combination leaves
        /// the recorder uninitialised.
        /// </summary>
        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes) => sampleRate = sampleRateInHz;
        public void StartRecording() { sound = Microphone.Sound(sampleRate); heard = 0; recording = true; }
        public void Stop() => recording = false;
        public void Release() => recording = false;

        public int Read(short[] audioData, int offsetInShorts, int sizeInShorts)
        {
            if (!recording) return -3;
            Thread.Sleep(sizeInShorts * 1000 / sampleRate);
            Array.Clear(audioData, offsetInShorts, sizeInShorts);
            Array.Copy(sound, Math.Min(heard, sound.Length), audioData, offsetInShorts, Math.Clamp(sound.Length - heard, 0, sizeInShorts));
            heard += sizeInShorts;
            return sizeInShorts;
        }
    }

    /// <summary>Records the microphone into an MPEG-4 file whose header gives the recording's length (no media in it).</summary>
    public class MediaRecorder : Java.Lang.Object
    {
        string? outputFile;
        OutputFormat format;
        Stopwatch? clock;
        int samplingRate = 8000;
        short[] sound = [];
        int heard;
        public MediaRecorder() { }
        public MediaRecorder(Context? context) { }
        public void Reset() { outputFile = null; clock = null; }
        /// <summary>
        /// Source, encoder and bit rate are ignored, and the order of the setter calls is never
        /// checked, unlike Android, which throws IllegalStateException when they come out of order.
        /// </summary>
        public void SetAudioSource(AudioSource audioSource) { }
        public void SetOutputFormat(OutputFormat outputFormat) => format = outputFormat;
        public void SetAudioEncoder(AudioEncoder audioEncoder) { }
        public void SetAudioSamplingRate(int samplingRate) => this.samplingRate = samplingRate;
        public void SetAudioEncodingBitRate(int bitRate) { }
        public void SetOutputFile(string? path) => outputFile = path;
        public void Prepare() { if (outputFile == null || format != OutputFormat.Mpeg4) throw new Java.Lang.Exception("prepare failed"); }
        public void Start() { sound = Microphone.Sound(samplingRate); heard = 0; clock = Stopwatch.StartNew(); }

        /// <summary>The largest sample heard since the last call.</summary>
        public int MaxAmplitude
        {
            get
            {
                var now = clock == null ? heard : Math.Min(sound.Length, (int)(clock.Elapsed.TotalSeconds * samplingRate));
                var max = 0;
                for (; heard < now; heard++) max = Math.Max(max, Math.Abs((int)sound[heard]));
                return max;
            }
        }

        public void Stop()
        {
            if (clock == null) throw new Java.Lang.Exception("stop called in an invalid state");
            Mp4.Write(outputFile!, clock.Elapsed, "M4A ");
            clock = null;
        }

        /// <summary>
        /// Release only resets here, so the recorder can be set up again; on Android a released
        /// recorder can no longer be used.
        /// </summary>
        public void Release() => Reset();
    }

    /// <summary>The plainest MPEG-4 file: ftyp, moov with the movie header (duration in ms), and the media data.</summary>
    internal static class Mp4
    {
        public static void Write(string path, TimeSpan duration, string brand, byte[]? media = null)
        {
            using var file = new BinaryWriter(File.Create(path));
            void Box(string type, byte[] body) { file.Write(Big(8 + body.Length)); file.Write(System.Text.Encoding.ASCII.GetBytes(type)); file.Write(body); }
            Box("ftyp", [.. System.Text.Encoding.ASCII.GetBytes(brand), 0, 0, 0, 0, .. System.Text.Encoding.ASCII.GetBytes("isom" + brand)]);
            var mvhd = new byte[100];
            Big(1000).CopyTo(mvhd, 12);
            Big((int)duration.TotalMilliseconds).CopyTo(mvhd, 16);
            Big(0x00010000).CopyTo(mvhd, 20);
            var moov = new MemoryStream();
            moov.Write(Big(108)); moov.Write("mvhd"u8); moov.Write(mvhd);
            Box("moov", moov.ToArray());
            Box("mdat", media ?? []);
        }

        /// <summary>The movie header's duration in ms, or null when the file has none.</summary>
        public static int? ReadDuration(byte[] data)
        {
            int BigAt(int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
            for (int at = 0, end = data.Length; at + 8 <= end;)
            {
                var size = BigAt(at);
                var type = System.Text.Encoding.ASCII.GetString(data, at + 4, 4);
                if (type == "moov") { end = at + size; at += 8; continue; }
                if (type == "mvhd" && at + 28 <= data.Length)
                    return (int)((long)(uint)BigAt(at + 24) * 1000 / BigAt(at + 20));
                if (size < 8) return null;
                at += size;
            }
            return null;
        }

        static byte[] Big(int value) => [(byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value];
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public AudioContentType ContentType { get; private init; }

        public class Builder
        {
            AudioContentType contentType;
            public Builder SetContentType(AudioContentType type) { contentType = type; return this; }
            public AudioAttributes Build() => new() { ContentType = contentType };
        }
    }

    /// <summary>Plays a WAV or MPEG-4 file for its length; the position moves with the clock.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        string? path;
        int positionAtStart;
        Stopwatch? playing;
        Timer? end;

        public event EventHandler? Prepared;
        public event EventHandler? Completion;

        public int Duration { get; private set; }
        public bool IsPlaying => playing != null;
        public int CurrentPosition => playing == null ? positionAtStart : Math.Min(Duration, positionAtStart + (int)playing.ElapsedMilliseconds);

        public void SetDataSource(string path)
        {
            if (!File.Exists(path)) throw new Java.Lang.Exception("setDataSource failed: " + path);
            this.path = path;
        }

        /// <summary>
        /// Both are ignored and no sound is played: only the position and the Completion event
        /// follow the clock, unlike Android's MediaPlayer, which plays the audio.
        /// </summary>
        public void SetAudioAttributes(AudioAttributes attributes) { }
        public void SetAudioStreamType(Stream streamType) { }

        public void PrepareAsync()
        {
            var source = path ?? throw new Java.Lang.Exception("prepareAsync called in an invalid state");
            System.Threading.Tasks.Task.Delay(10).ContinueWith(_ =>
            {
                Duration = ReadDuration(File.ReadAllBytes(source));
                Looper.PostToMain(() => Prepared?.Invoke(this, EventArgs.Empty));
            });
        }

        static int ReadDuration(byte[] data)
        {
            if (data.Length >= 44 && System.Text.Encoding.ASCII.GetString(data, 0, 4) == "RIFF")
            {
                var byteRate = BitConverter.ToInt32(data, 28);
                var dataLength = BitConverter.ToInt32(data, 40);
                return byteRate == 0 ? 0 : (int)((long)dataLength * 1000 / byteRate);
            }
            // A file that is neither RIFF nor has a movie header gets a duration of 0 and Prepared
            // still fires, where Android would report an error instead.
            return Mp4.ReadDuration(data) ?? 0;
        }

        public void Start()
        {
            if (playing != null) return;
            if (positionAtStart >= Duration) positionAtStart = 0;
            playing = Stopwatch.StartNew();
            end = new Timer(_ => Looper.PostToMain(Complete), null, Duration - positionAtStart, Timeout.Infinite);
        }

        void Complete()
        {
            if (playing == null) return;
            Halt();
            positionAtStart = Duration;
            Completion?.Invoke(this, EventArgs.Empty);
        }

        public void Pause() => Halt();
        public void Stop() { Halt(); positionAtStart = 0; }
        /// <summary>
        /// Unlike Android, a released player can be given a new data source and used again.
        /// </summary>
        public void Release() { Halt(); path = null; }

        public void SeekTo(int msec)
        {
            var wasPlaying = playing != null;
            Halt();
            positionAtStart = Math.Clamp(msec, 0, Duration);
            if (wasPlaying) Start();
        }

        void Halt()
        {
            positionAtStart = CurrentPosition;
            playing = null;
            end?.Dispose();
            end = null;
        }
    }
}

namespace Android.Speech
{
    public enum SpeechRecognizerError { NoMatch = 7 }

    public interface IRecognitionListener
    {
        void OnBeginningOfSpeech();
        void OnBufferReceived(byte[]? buffer);
        void OnEndOfSpeech();
        void OnError([Android.Runtime.GeneratedEnum] SpeechRecognizerError error);
        void OnEvent(int eventType, Bundle? @params);
        void OnReadyForSpeech(Bundle? @params);
        void OnRmsChanged(float rmsdB);
        void OnPartialResults(Bundle? partialResults);
        void OnResults(Bundle? results);
    }

    public static class RecognizerIntent
    {
        public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
        public const string ExtraLanguageModel = "android.speech.extra.LANGUAGE_MODEL";
        public const string LanguageModelFreeForm = "free_form";
        public const string ExtraLanguage = "android.speech.extra.LANGUAGE";
        public const string ExtraSpeechInputCompleteSilenceLengthMillis = "android.speech.extras.SPEECH_INPUT_COMPLETE_SILENCE_LENGTH_MILLIS";
        public const string ExtraSpeechInputPossiblyCompleteSilenceLengthMillis = "android.speech.extras.SPEECH_INPUT_POSSIBLY_COMPLETE_SILENCE_LENGTH_MILLIS";
        public const string ExtraPartialResults = "android.speech.extra.PARTIAL_RESULTS";
    }

    public class SpeechRecognizer : Java.Lang.Object
    {
        public const string ResultsRecognition = "results_recognition";

        /// <summary>Stand-in plumbing: what the person says (null: nothing heard).</summary>
        public static Func<Task<string?>> Speech = () => Task.FromResult<string?>(null);

        IRecognitionListener? listener;
        int session;

        public static SpeechRecognizer CreateSpeechRecognizer(Context? context) => new();
        public void SetRecognitionListener(IRecognitionListener? listener) => this.listener = listener;
        /// <summary>
        /// Stopping here drops the pending result, whereas Android's StopListening recognises the
        /// speech captured so far and still delivers results.
        /// </summary>
        public void StopListening() => session++;
        public void Destroy() { session++; listener = null; }

        /// <summary>
        /// The intent's extras, such as the language and partial results, are ignored, and
        /// OnRmsChanged and OnPartialResults are never called, unlike Android.
        /// </summary>
        public async void StartListening(Intent recognizerIntent)
        {
            var current = ++session;
            Looper.PostToMain(() => listener?.OnReadyForSpeech(new Bundle()));
            var heard = await Speech();
            Looper.PostToMain(() =>
            {
                if (current != session || listener == null) return;
                listener.OnBeginningOfSpeech();
                listener.OnEndOfSpeech();
                if (string.IsNullOrEmpty(heard)) { listener.OnError(SpeechRecognizerError.NoMatch); return; }
                var results = new Bundle();
                results.PutStringArrayList(ResultsRecognition, new List<string> { heard });
                listener.OnResults(results);
            });
        }
    }
}
