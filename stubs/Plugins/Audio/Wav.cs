/*
 * Not a package: WAV helpers shared by the audio stand-ins (Plugin.SimpleAudioPlayer and
 * Plugin.AudioRecorder) — the length of a clip and a silent clip of a given length.
 */
using System;
using System.IO;
using System.Text;

namespace Stubs
{
    static class Wav
    {
        const int SampleRate = 16000;

        /// <summary>
        /// Playing time of a PCM WAV held in memory; zero when the data is not a WAV.
        /// </summary>
        public static TimeSpan Duration(byte[] data)
        {
            if (data.Length < 12 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(data, 8, 4) != "WAVE")
                return TimeSpan.Zero;
            int byteRate = 0;
            int pos = 12;
            while (pos + 8 <= data.Length)
            {
                string id = Encoding.ASCII.GetString(data, pos, 4);
                int size = BitConverter.ToInt32(data, pos + 4);
                if (id == "fmt " && pos + 20 <= data.Length)
                    byteRate = BitConverter.ToInt32(data, pos + 16);
                if (id == "data")
                {
                    if (byteRate <= 0)
                        return TimeSpan.Zero;
                    long bytes = Math.Min(size, data.Length - pos - 8);
                    return TimeSpan.FromSeconds((double)bytes / byteRate);
                }
                if (size < 0)
                    break;
                pos += 8 + size + (size & 1);
            }
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Writes a 16 kHz mono 16-bit PCM WAV of silence lasting the given time.
        /// </summary>
        public static void WriteSilence(string path, TimeSpan length)
        {
            int dataSize = (int)(length.TotalSeconds * SampleRate) * 2;
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                w.Write(36 + dataSize);
                w.Write(Encoding.ASCII.GetBytes("WAVE"));
                w.Write(Encoding.ASCII.GetBytes("fmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(SampleRate);
                w.Write(SampleRate * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(dataSize);
                w.Write(new byte[dataSize]);
            }
        }
    }
}
