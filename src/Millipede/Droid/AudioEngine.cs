/*
 * Plays game sounds that are packed into one composite audio asset described by a JSON index. The
 * constructor opens the composite's file descriptor once and records each indexed sound's offset,
 * length and duration as unprepared. Load reads that sound's bytes through the shared descriptor,
 * prepares it with a fresh id, and caches it. Play loads on demand and hands off to the sound.
 * ProcessPlay then decides, from the sound's play mode and group, whether a voice is mixed into
 * DynamicOutput. The static converters turn PCM bytes or mono WAV data into floats in roughly
 * −1..1 at the engine's 44100 Hz rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using System.Threading;

using TinyIoC;
using Millipede.Core;
using RALTAVIO;
using Android.Content.Res;
using Android.Media;
using Java.IO;
using Android.Runtime;
using Newtonsoft.Json.Linq;
using ThreadPriority = global::System.Threading.ThreadPriority;

namespace Millipede.Droid
{
    public class AudioEngine : IAudioEngine
    {
        /// <summary>
        /// Output mixing rate, and the rate ConvertBytes resamples to.
        /// </summary>
        public const int SampleRate = 44100;

        public DynamicOutput DynamicOutput { get; private set; }
        /// <summary>
        /// Starts at −1 so the first prepared sound gets id 0. It is static, so ids keep counting
        /// across every engine instance.
        /// </summary>
        static int SoundIdPool = -1;

        public string[] GetAllAudioNames()
        {
            List<string> audioResourceNames = new List<string>();
            
            // Lists every name in the index, loaded or not, because prepared sounds stay in
            // unpreparedSounds as well.
            foreach (AudioSound sound in unpreparedSounds.Values)
            {
                audioResourceNames.Add(sound.Name);
            }

            return audioResourceNames.ToArray();

        }

        string AudioResourcePath = string.Concat("assets", Java.IO.File.Separator, "audio");
        string[] AudioExtensions = new string[] { "wav", "aac" };
        string[] audioResources;
        AssetFileDescriptor compFd;
        Java.IO.FileDescriptor fd;
        /// <summary>
        /// Maps a group name to the voice most recently started in that group; ProcessPlay replaces
        /// the entry on each accepted play.
        /// </summary>
        Dictionary<String,AudioVoice> audioGroups;

        /// <summary>
        /// Every entry parsed from the index, keyed by name; Load looks sounds up here.
        /// </summary>
        Dictionary<string, AudioSound> unpreparedSounds = new Dictionary<string, AudioSound>();

        /// <summary>
        /// Only sounds whose bytes were read and prepared successfully; Play and IsLoaded check
        /// this one.
        /// </summary>
        Dictionary<string, AudioSound> sounds = new Dictionary<string, AudioSound>();

        bool isEnabled = true;

        public AudioEngine(ITK421ResourceLoader resourceLoader)
        {
            DynamicOutput = new DynamicOutput(SampleRate);
            audioGroups = new Dictionary<string, AudioVoice>();

            audioResources = Android.App.Application.Context.Assets.List(AudioResourcePath);

            unpreparedSounds = new Dictionary<string, AudioSound>();

            String audioJson = resourceLoader.LoadStringResource(System.IO.Path.Combine(AudioResourcePath, "audiocomp.json"));
            JObject obj = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(audioJson);
            JArray array = obj["AudioFiles"] as JArray;
            int count = 0;

            DateTime startTime = DateTime.UtcNow;


            // The composite is found under either extension, and its descriptor stays open for the
            // engine's lifetime because each PrepareSound reads through fd.
            string path = GetAudioResourcePath("audiocomp");
            compFd = Android.App.Application.Context.Assets.OpenFd(path);
            fd = compFd.FileDescriptor;

            foreach (JObject sound in array)
            {
                String soundName = (String)sound["Name"];
                int soundOffset = (int)(sound["Offset"]);
                int soundLength = (int)sound["Length"];
                double duration = (double)sound["Duration"];

                // With duplicate names the first index entry wins; later ones are only logged and
                // not counted.
                if (!unpreparedSounds.ContainsKey(soundName))
                {
                    unpreparedSounds.Add(soundName, new AudioSound(this, soundName, soundOffset, soundLength, duration));
                    count++;
                }
                else
                {
                    System.Console.WriteLine("** The audio file name key is already in use: {0}", soundName);
                }

            }
            // Seconds is the whole-seconds part of the elapsed TimeSpan, so a 1.7 s parse prints
            // 1.
            System.Console.WriteLine("*** Parsed audio {0} files of total {1} in secs: {2}", count, array.Count, (DateTime.UtcNow - startTime).Seconds);

        }

        bool PrepareSound(AudioSound sound, string group, AudioPlayMode mode, int voiceCount)
        {

            try
            {
                // Seeks to the asset's start inside the package plus the sound's offset within the
                // composite. For example, StartOffset 1000 and Offset 200 give position 1200.
                Java.IO.FileInputStream stream = new Java.IO.FileInputStream(fd);

                stream.Channel.Position(compFd.StartOffset + sound.Offset);

                int size = sound.Length;
                byte[] bytes = new byte[size];
                int readSize = stream.Read(bytes, 0, size);
                // Keeps reading until Length bytes are in or a read returns 0 or less; a short
                // read leaves the rest of the buffer zero.
                for (int sz = readSize; readSize > 0 && sz < size; sz += readSize)
                {
                    readSize = stream.Read(bytes, sz, size - sz);
                }

                sound.prepareSound(++SoundIdPool, bytes, group, mode, voiceCount);

                return true;

            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false, which leaves the sound out of
                // sounds so a later Load tries again.
                System.Console.WriteLine("** Could not load: {0} - exception: {1}", sound.Name, ex);

            }

            return false;

        }

        public bool Enabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
                // Disabling stops every loaded sound; enabling again restarts nothing.
                if (!value)
                    Clear();
            }
        }

        public IAudioSound Load(String name, String group, bool stream = false, AudioPlayMode mode = AudioPlayMode.Replace, int voiceCount = 1)
        {

            // A cached sound is returned as is, so group, mode and voiceCount from later calls are
            // ignored.
            if (sounds.ContainsKey(name))
                return sounds[name];

            AudioSound sound = null;
            if (unpreparedSounds.ContainsKey(name))
            {
                sound = unpreparedSounds[name];
            }
            else
            {
                System.Console.WriteLine("** The audiosound data could not be found for: {0}", name);
            }

            // A sound whose preparation failed is still returned but not cached, so IsLoaded stays
            // false for it.
            if (sound != null && PrepareSound(sound, group, mode, voiceCount))
            {
                sounds.Add(name, sound);
            }

            return sound;

        }



        public IAudioVoice Play(String name, float volume = 1.0f, float pan = 0.0f, bool synchroniseStartTime = false)
        {

            if (!isEnabled)
                return null;

            if (!sounds.ContainsKey(name))
            {
                // On-demand loads use no group, Replace mode and one voice. A sound first reached
                // through Play keeps those settings.
                Load(name, null, false, AudioPlayMode.Replace, 1);
            }

            // Still missing when the name is not in the index or preparation failed.
            if (!sounds.ContainsKey(name))
                return null;


            AudioSound sound = sounds[name];

            System.Console.WriteLine("PLAY - sound.Name {0}", sound.Name);
            return sound.Play(volume, pan);

        }

        public Dictionary<String, IAudioVoice> PlaySounds(String[] soundNames, float volume = 1.0f, float pan = 0.0f, bool synchroniseStartTime = false)
        {

            if (!isEnabled)
                return null;

            Dictionary<String, IAudioVoice> soundPlays = new Dictionary<string, IAudioVoice>();
            for (int i = 0; i < soundNames.Length; i++)
            {
                String name = soundNames[i];
                // A repeated name overwrites its earlier entry, so the dictionary holds the voice
                // from the last play of each name.
                soundPlays[name] = Play(name, volume, pan, synchroniseStartTime);
            }
            return soundPlays;

        }

        /// <summary>
        /// Returns the id from MixInOutput, or −1 when the mode rejects playback.
        /// </summary>
        public int ProcessPlay(AudioVoice voice)
        {

            int soundId = -1;
            AudioVoice checkVoice = null;
            bool playBack = false;
            switch (voice.AudioSound.Mode)
            {
                case AudioPlayMode.Replace:
                    playBack = true;
                    break;
                case AudioPlayMode.DoNotReplace:


                    // With no group, or a group seen for the first time, the check falls back to
                    // this voice's own Playing state.
                    checkVoice = voice;
                    if (voice.AudioSound.Group != null && audioGroups.ContainsKey(voice.AudioSound.Group))
                        checkVoice = audioGroups[voice.AudioSound.Group];

                    playBack = (checkVoice == null || checkVoice.Playing == false);

                    break;
                case AudioPlayMode.ReplaceWithHigherVolume:

                    checkVoice = voice;
                    if (voice.AudioSound.Group != null && audioGroups.ContainsKey(voice.AudioSound.Group))
                        checkVoice = audioGroups[voice.AudioSound.Group];


                    if (checkVoice != null && checkVoice.Playing == true)
                    {
                        // Replaces only if louder: 0.8 against a playing 0.5 plays, while 0.5
                        // against 0.5 does not.
                        playBack = (voice.Volume > checkVoice.Volume);
                    }
                    else
                    {
                        playBack = true;
                    }
                    break;
                case AudioPlayMode.Repeat:
                    // Repeat starts the voice only when it is not already playing.
                    playBack = !voice.Playing;
                    break;
                default:

                    // Any other mode leaves playBack false, so −1 is returned.
                    break;

            }
            if (playBack)
            {
                if (voice.AudioSound.Group != null)
                {
                    if (audioGroups.ContainsKey(voice.AudioSound.Group))
                    {
                        // The previous voice in the group is cleared before this one takes its
                        // place, so each group keeps one tracked voice.
                        audioGroups[voice.AudioSound.Group].Clear();
                    }
                    audioGroups[voice.AudioSound.Group] = voice;
                }
                soundId = DynamicOutput.MixInOutput(voice.AudioSound.Samples, voice.Volume, voice.AudioSound.Mode);

            }
            return soundId;


        }

        public double GetDuration(String name)
        {
            if (IsLoaded(name))
            {
                AudioSound sound = sounds[name];
                return sound.GetDuration();
            }

            System.Console.WriteLine("********** GET DURATION (Not Loaded!) - " + name);
            // Names not loaded report a one-second duration instead of failing.
            return (1.0);
        }

        public bool IsLoaded(String name)
        {
            return sounds.ContainsKey(name);

        }

        public void Unload(String name)
        {
            // Only clears playback; the entry stays in sounds, so IsLoaded keeps returning true.
            ClearSound(name);
        }

        public void Clear()
        {
            // Stops each loaded sound but keeps it cached and prepared.
            foreach (AudioSound sound in sounds.Values)
            {
                sound.Clear();
            }

        }


        public void ClearSound(String name)
        {
            if (sounds.ContainsKey(name))
            {
                AudioSound sound = sounds[name];
                sound.Clear();

            }
        }

        public void ClearGroup(String group)
        {

            foreach (var kv in sounds)
            {

                // The group argument must not be null; sounds whose Group is null never match.
                if (group.Equals(kv.Value.Group))
                {
                    kv.Value.Clear();
                }

            }
        }

        public void Synchronise()
        {
            // NOP
        }

        public void PauseOutput()
        {
            if (DynamicOutput != null)
                DynamicOutput.Pause();
        }

        public void ResumeOutput()
        {
            if (DynamicOutput != null)
                DynamicOutput.Resume();
        }

        private String GetAudioResourcePath(String name)
        {
            // Tries wav before aac and returns the first asset found; null means neither exists.
            foreach (string ext in AudioExtensions)
            {
                string testName = $"{name}.{ext}";
                bool hasResource = audioResources.Contains(testName);

                if (hasResource)
                {
                    return AudioResourcePath + Java.IO.File.Separator + testName;

                }

            }

            return null;

        }

        public static float[] ConvertBytes(byte[] bytes, int bytesCount, Encoding format, int sampleRate, bool logBytes = false)
        {
            // Two bytes per sample for 16-bit PCM, one for anything else. Formats other than 8-
            // and 16-bit leave their floats at 0.
            int numBytesPerChannel = (format == Encoding.Pcm16bit)?2:1;
            float[] floats = new float[bytesCount / numBytesPerChannel];
            int length = floats.Length;
            int outputIndex = 0;
            for ( int i = 0; i < bytesCount;) {

                if (format == Encoding.Pcm8bit)
                {
                    // bytes 0->255
                    int rawByte = bytes[i];
                    // Unsigned 8-bit PCM centres on 128: byte 0 gives −128/127 ≈ −1.008, and byte
                    // 255 gives 1.0.
                    rawByte -= 128; // -128 -> 127
                    floats[outputIndex] = rawByte / 127.0f; // > -1.0 -> 1.0
                }
                else if (format == Encoding.Pcm16bit)
                {
                    // bytes 0->255
                    Int16 rawInt = BitConverter.ToInt16(bytes, i);
                    // BitConverter uses the platform byte order, which is little-endian on
                    // Android, matching 16-bit PCM.
                    floats[outputIndex] = rawInt / 32767.0f; // > -1.0 -> 1.0

                    if (logBytes)
                    {
                        System.Console.WriteLine("byte1: {0}, byte2: {1}, int16: {2}, float: {3}", bytes[i], bytes[i + 1], rawInt, floats[outputIndex]);
                    }
                }

                outputIndex++;
                i += numBytesPerChannel;

            }

            if (sampleRate != AudioEngine.SampleRate)
            {
                // simple interp resample
                float modAmount = (float)AudioEngine.SampleRate / sampleRate;
                // For a 22050 Hz source the factor is 2.0, so 1000 samples become 2000.
                float[] modified = new float[(int)(length * modAmount)];
                int modLength = modified.Length;
                for (int i = 0; i < modLength; i++)
                {
                    // Output i reads source position i / factor. With a factor of 2, i = 3 gives
                    // 1.5, a lerp halfway between samples 1 and 2. index2 is clamped so the last
                    // output reuses the final sample.
                    float index = i / modAmount;
                    int index1 = (int)index;
                    float t = index - index1;
                    int index2 = Math.Min(index1 + 1, length - 1);
                    modified[i] = MilliMath.Lerp(floats[index1], floats[index2], t);

                }
                floats = modified;

            }

            return floats;
        }

        public static float[] ConvertMonoWav(byte[] wav)
        {
            // Skips the 12-byte RIFF header (tag, size, WAVE), then walks chunks until one tagged
            // "data".
            int dataStart = 12;
            while (
                wav[dataStart] != 'd' || wav[dataStart + 1] != 'a' || wav[dataStart + 2] != 't' || wav[dataStart + 3] != 'a'

                ) {

                dataStart += 4;
                // Little-endian chunk size. A "fmt " chunk at 12 with size 16 sends the scan to 12
                // + 4 + 4 + 16 = 36.
                int size = wav[dataStart] + wav[dataStart + 1] * 256 + wav[dataStart + 2] * 65536 + wav[dataStart + 3] * 16777216;

                dataStart += 4 + size;

            }
            // Skips the "data" tag and its 4-byte size; the samples are the chunk's size in bytes,
            // or what is left of the array when that is shorter.
            int dataSize = wav[dataStart + 4] + wav[dataStart + 5] * 256 + wav[dataStart + 6] * 65536 + wav[dataStart + 7] * 16777216;
            dataStart += 8;

            // The uint casts make the smaller of the declared size and the bytes actually left
            // win. Halving gives 16-bit samples: 1000 declared bytes with 800 left yields 400.
            int numSamples = (int)Math.Min((uint)dataSize, (uint)(wav.Length - dataStart)) / 2;
            float[] floats = new float[numSamples];

            int index = 0;
            while (index < numSamples)
            {
                // Each 16-bit value becomes one output sample, so stereo data would come out
                // interleaved.
                Int16 rawInt = BitConverter.ToInt16(wav, dataStart);
                floats[index] = rawInt / 32767.0f; // > -1.0 -> 1.0

                dataStart += 2;
                index++;

            }

            return floats;

        }
    }
}
