// Stand-in for the Android host: the audio output and input of Mono.Android that
// src/Millipede/Droid calls. An AudioTrack keeps the samples written to it, at the pace of its
// sample rate; an AudioRecord reads the PCM that the host gives it, and silence otherwise.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Android.Media
{
    public enum Encoding
    {
        Pcm16bit = 2,
        Pcm8bit = 3,
    }

    public enum ChannelIn
    {
        Mono = 16,
    }

    public enum ChannelOut
    {
        Mono = 4,
    }

    public enum Stream
    {
        Music = 3,
    }

    public enum AudioTrackMode
    {
        Static = 0,
        Stream = 1,
    }

    public enum AudioSource
    {
        Default = 0,
        Mic = 1,
    }

    public enum State
    {
        Uninitialized = 0,
        Initialized = 1,
    }

    public enum TrackStatus
    {
        ErrorBadValue = -2,
    }

    public class MediaRecorder : Java.Lang.Object
    {
    }

    public class AudioTrack : Java.Lang.Object
    {
        static readonly List<AudioTrack> created = new List<AudioTrack>();

        readonly int sampleRate;
        readonly List<short> written = new List<short>();

        public AudioTrack(Stream streamType, int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat, int bufferSizeInBytes, AudioTrackMode mode)
        {
            sampleRate = sampleRateInHz;
            lock (created)
                created.Add(this);
        }

        /// <summary>
        /// Every track made so far, for the host to listen to.
        /// </summary>
        public static AudioTrack[] Created
        {
            get { lock (created) return created.ToArray(); }
        }

        public short[] Written
        {
            get { lock (written) return written.ToArray(); }
        }

        public void Play()
        {
        }

        /// <summary>
        /// Keeps the samples and blocks for as long as they take to play.
        /// </summary>
        public int Write(short[] audioData, int offsetInShorts, int sizeInShorts)
        {
            lock (written)
                written.AddRange(new ArraySegment<short>(audioData, offsetInShorts, sizeInShorts));
            System.Threading.Thread.Sleep(sizeInShorts * 1000 / sampleRate);
            return sizeInShorts;
        }

        public void Stop()
        {
        }

        public void Release()
        {
        }
    }

    public class AudioRecord : Java.Lang.Object
    {
        static readonly Queue<byte> input = new Queue<byte>();

        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
        {
            SampleRate = sampleRateInHz;
            AudioFormat = audioFormat;
            State = State.Initialized;
        }

        /// <summary>
        /// The host's part: PCM in the recorder's format that the microphone hears next.
        /// </summary>
        public static void Hear(byte[] pcm)
        {
            lock (input)
            {
                foreach (var b in pcm)
                    input.Enqueue(b);
            }
        }

        public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat)
        {
            return sampleRateInHz / 10 * (audioFormat == Encoding.Pcm16bit ? 2 : 1);
        }

        public Encoding AudioFormat { get; private set; }

        public int SampleRate { get; private set; }

        public State State { get; private set; }

        public void StartRecording()
        {
        }

        /// <summary>
        /// Fills the buffer from what the host gave, silence after it, at the pace of the sample rate.
        /// </summary>
        public async Task<int> ReadAsync(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            var bytesPerSample = AudioFormat == Encoding.Pcm16bit ? 2 : 1;
            await Task.Delay(sizeInBytes / bytesPerSample * 1000 / SampleRate);
            lock (input)
            {
                for (int i = 0; i < sizeInBytes; i++)
                    audioData[offsetInBytes + i] = input.Count > 0 ? input.Dequeue() : (byte)(AudioFormat == Encoding.Pcm8bit ? 128 : 0);
            }
            return sizeInBytes;
        }

        public void Stop()
        {
        }

        public void Release()
        {
        }
    }
}
