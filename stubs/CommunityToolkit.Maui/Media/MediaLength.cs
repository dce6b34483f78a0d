// Stand-in helper (not a toolkit type): how long a piece of media plays, read from a WAV header or an MP4 movie header.
using System.Buffers.Binary;
using System.Text;

namespace CommunityToolkit.Maui.Media;

internal static class MediaLength
{
	public static TimeSpan Of(byte[] media)
	{
		if (media.Length >= 12 && Encoding.ASCII.GetString(media, 0, 4) == "RIFF" && Encoding.ASCII.GetString(media, 8, 4) == "WAVE")
		{
			uint byteRate = 0;
			for (var chunk = 12; chunk + 8 <= media.Length;)
			{
				var id = Encoding.ASCII.GetString(media, chunk, 4);
				var size = BinaryPrimitives.ReadUInt32LittleEndian(media.AsSpan(chunk + 4));
				if (id == "fmt " && chunk + 20 <= media.Length)
					byteRate = BinaryPrimitives.ReadUInt32LittleEndian(media.AsSpan(chunk + 16));
				else if (id == "data" && byteRate > 0)
					return TimeSpan.FromSeconds((double)Math.Min(size, (uint)(media.Length - chunk - 8)) / byteRate);
				chunk += 8 + (int)size + (int)(size & 1);
			}
			return TimeSpan.Zero;
		}
		// Formats other than WAV and MP4, MP3 for one, give zero here; the toolkit's MediaElement
		// reports the length of any format the platform plays.
		var header = media.AsSpan().IndexOf("mvhd"u8);
		if (header < 4 || header + 36 > media.Length)
			return TimeSpan.Zero;
		var version1 = media[header + 4] == 1;
		var timescale = BinaryPrimitives.ReadUInt32BigEndian(media.AsSpan(header + (version1 ? 24 : 16)));
		var units = version1
			? BinaryPrimitives.ReadUInt64BigEndian(media.AsSpan(header + 28))
			: BinaryPrimitives.ReadUInt32BigEndian(media.AsSpan(header + 20));
		return timescale == 0 ? TimeSpan.Zero : TimeSpan.FromSeconds((double)units / timescale);
	}
}
