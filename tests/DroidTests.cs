/*
 * Runs the Android layer, with the tests playing Android's side themselves. They set the display's
 * size and rotation, deliver sensor readings and recorded PCM, and read back the samples written
 * to audio tracks and the intents an activity started. Results from the sensors, the microphone
 * and other threads arrive through the shared dispatch's deferred queue. WaitFor therefore flushes
 * that queue while polling, and tests flush it after registering and after disposing handlers.
 * Display changes are put back in finally blocks, so later tests see rotation 0 again.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using AudioRecord = Android.Media.AudioRecord;
using AudioTrack = Android.Media.AudioTrack;
using Android.Views;
using Millipede.Core;
using Millipede.Droid;
using Xunit;

namespace Millipede.Tests
{
    /// <summary>
    /// The jobs of the Android layer, with the test playing Android's part.
    /// </summary>
    public class DroidTests
    {
        /// <summary>
        /// The default display from the window service. Tests set its Width, Height and Rotation
        /// directly.
        /// </summary>
        static Display Display => ((IWindowManager)Application.Context.GetSystemService(Context.WindowService)).DefaultDisplay;

        /// <summary>
        /// Checks the condition every 10 ms and flushes deferred events each time, until the
        /// condition holds or the time runs out. It returns the final check, so a late success
        /// still counts.
        /// </summary>
        static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.UtcNow < until)
            {
                EventDispatch.SharedInstance().DispatchDeferred();
                Thread.Sleep(10);
            }
            return condition();
        }

        [Fact]
        public void UserSettingsKeepEachTypeUntilCleared()
        {
            var settings = new UserSettings();
            settings.Set("sound", true);
            settings.Set("name", "player");
            settings.Set("level", 3);
            settings.Set("volume", 0.5f);

            // Each value is read back with the getter for its own type.
            Assert.True(settings.GetBool("sound"));
            Assert.Equal("player", settings.GetString("name"));
            Assert.Equal(3, settings.GetInt("level"));
            Assert.Equal(0.5f, settings.GetFloat("volume"));
            Assert.True(settings.Has("level"));

            settings.Clear();
            Assert.False(settings.Has("sound"));
            // After Clear, Has is false, and a missing string reads as null.
            Assert.Null(new UserSettings().GetString("name"));
        }

        [Fact]
        public void AccelerometerReadingReachesListenerTurnedWithTheDisplay()
        {
            var accelerometer = new Accelerometer();
            var handler = new Core.EventHandler();
            AccelerometerData? reading = null;
            handler.Listen<AccelerometerData>(AccelerometerData.AccelerometerChanged, data => reading = data);
            // Emptying the queue first means the next flush delivers only what the reading
            // produces.
            EventDispatch.SharedInstance().DispatchDeferred();

            Display.Rotation = SurfaceOrientation.Rotation90;
            try
            {
                var sensors = (SensorManager)Application.Context.GetSystemService(Context.SensorService);
                // At rotation 90, device readings of 9.81 and 4.905 must arrive as x = −4.905 /
                // 9.81 = −0.5 and y = 9.81 / 9.81 = 1. So the values are divided by 9.81, the axes
                // swapped and one sign flipped.
                sensors.DeliverReading(SensorType.Accelerometer, 9.81f, 4.905f, 0);
                Assert.True(WaitFor(() => reading != null));
                // Turned a quarter, the display's x runs along the device's y.
                Assert.Equal(-0.5f, reading.Value.total.X, 3);
                Assert.Equal(1f, reading.Value.total.Y, 3);

                // Disposed while its listener is still there, it no longer reads the sensor.
                accelerometer.Dispose();
                reading = null;
                sensors.DeliverReading(SensorType.Accelerometer, 9.81f, 4.905f, 0);
                EventDispatch.SharedInstance().DispatchDeferred();
                Assert.Null(reading);
            }
            finally
            {
                Display.Rotation = SurfaceOrientation.Rotation0;
                handler.Dispose();
                EventDispatch.SharedInstance().DispatchDeferred();
                // The accelerometer has already been disposed in the try block, so Dispose must
                // accept a second call.
                accelerometer.Dispose();
            }
        }

        [Fact]
        public void OrientationChangeDeliversTheNewInterfaceOrientation()
        {
            var orientation = new Orientation();
            // At 1920 by 1080 and rotation 0, the display reads as upright landscape.
            Assert.Equal(InterfaceOrient.Orientations.UpsideUp | InterfaceOrient.Orientations.Landscape, orientation.InterfaceOrientation);
            var handler = new Core.EventHandler();
            OrientationData? changed = null;
            handler.Listen<OrientationData>(OrientationData.OrientationChanged, data => changed = data);
            EventDispatch.SharedInstance().DispatchDeferred();

            Display.Rotation = SurfaceOrientation.Rotation180;
            try
            {
                // After the reported turn, the delivered orientation follows the display's
                // rotation 180: upside-down landscape.
                OrientationEventListener.ReportOrientation(180);
                Assert.True(WaitFor(() => changed != null));
                Assert.Equal(InterfaceOrient.Orientations.UpsideDown | InterfaceOrient.Orientations.Landscape, changed.Value.orientation);

                // A phone (portrait at rotation 0) and a tablet (landscape at rotation 0), upright and turned.
                const InterfaceOrient.Orientations up = InterfaceOrient.Orientations.UpsideUp, down = InterfaceOrient.Orientations.UpsideDown;
                const InterfaceOrient.Orientations portrait = InterfaceOrient.Orientations.Portrait, landscape = InterfaceOrient.Orientations.Landscape;
                // In every row, the axis follows the width against the height: wider is landscape.
                // Rotation 270 marks the orientation upside down, while 0 and 90 leave it upright.
                foreach (var (width, height, rotation, expected) in new[] {
                    (1080, 1920, SurfaceOrientation.Rotation0, up | portrait), (1920, 1080, SurfaceOrientation.Rotation90, up | landscape),
                    (1920, 1080, SurfaceOrientation.Rotation270, down | landscape), (1280, 800, SurfaceOrientation.Rotation0, up | landscape),
                    (800, 1280, SurfaceOrientation.Rotation90, up | portrait) })
                {
                    Display.Width = width;
                    Display.Height = height;
                    Display.Rotation = rotation;
                    Assert.Equal(expected, orientation.InterfaceOrientation);
                }
            }
            finally
            {
                Display.Width = 1920;
                Display.Height = 1080;
                Display.Rotation = SurfaceOrientation.Rotation0;
                handler.Dispose();
                EventDispatch.SharedInstance().DispatchDeferred();
                orientation.Dispose();
            }
        }

        [Fact]
        public void SystemLimitsReportThisMachinesMemory()
        {
            // The second field of the MemTotal line is the size in kilobytes. DevicePhysicalMemory
            // must report the same amount in bytes.
            var kilobytes = File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:")).Split(' ').Where(s => s.Length > 0).ElementAt(1);
            Assert.Equal(ulong.Parse(kilobytes) * 1024, new SystemLimits().DevicePhysicalMemory());
        }

        [Fact]
        public void TimerRunsItsCallbackUntilStopped()
        {
            var ticks = 0;
            // The callback may run off the test thread, hence Interlocked. The 5 is the timer's
            // interval.
            var timer = new Droid.Timer(() => Interlocked.Increment(ref ticks), 5);
            timer.Start();
            Assert.True(WaitFor(() => ticks >= 3));
            timer.Stop();
            // The first pause lets a tick already under way finish. After that, the count must not
            // change over the next 100 ms.
            Thread.Sleep(50);
            var stopped = ticks;
            Thread.Sleep(100);
            Assert.Equal(stopped, ticks);
        }

        [Fact]
        public void HttpQueriesReturnTheBodyAndKeepTheServersCookie()
        {
            var url = "http://127.0.0.1:" + FreePort() + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            string cookieSent = null;
            // Answers two requests. A GET gets "hello" and a session cookie. A POST gets its own
            // body back, and the server records the Cookie header it was sent.
            var server = Task.Run(() =>
            {
                for (var i = 0; i < 2; i++)
                {
                    var context = listener.GetContext();
                    var body = context.Request.HttpMethod == "POST"
                        ? new StreamReader(context.Request.InputStream).ReadToEnd()
                        : "hello";
                    if (context.Request.HttpMethod == "GET")
                        context.Response.Headers.Add("Set-Cookie", "session=abc; Path=/");
                    else
                        cookieSent = context.Request.Headers["Cookie"];
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });

            try
            {
                var factory = new HttpQueryFactory();
                // Result blocks until the task ends. The result carries both the body bytes and
                // the response.
                var get = factory.Get(url + "get").Result;
                Assert.Equal("hello", Encoding.UTF8.GetString(get.bytes));
                Assert.Equal(HttpStatusCode.OK, get.response.StatusCode);

                var post = factory.Post(url + "post", "{\"score\":10}").Result;
                Assert.Equal("{\"score\":10}", Encoding.UTF8.GetString(post.bytes));
                Assert.True(server.Wait(5000));
                // The POST sent back the cookie that the GET set, so the factory keeps cookies
                // between requests.
                Assert.Equal("session=abc", cookieSent);
            }
            finally
            {
                listener.Stop();
            }
        }

        static int FreePort()
        {
            // Port 0 makes the system choose a free port. The listener is stopped at once so the
            // caller can use that port.
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void HttpQueryToAClosedPortGivesNoResponse()
        {
            // Nothing listens on the port, so the connection fails. Get still completes, with a
            // null response and null bytes instead of an exception.
            var result = new HttpQueryFactory().Get("http://127.0.0.1:" + FreePort() + "/").Result;
            Assert.Null(result.response);
            Assert.Null(result.bytes);
        }

        [Fact]
        public void AudioEnginePlaysThePacksSoundThroughTheMixer()
        {
            var engine = new Droid.AudioEngine(new TK421ResourceLoader());
            Assert.Contains("tone", engine.GetAllAudioNames());
            // Unknown names give null from both Load and Play.
            Assert.Null(engine.Load("unknown", "sfx"));
            Assert.Null(engine.Play("unknown"));
            engine.Load("tone", "sfx");
            Assert.Equal(0.1, engine.GetDuration("tone"), 3);

            var voice = (AudioVoice)engine.Play("tone");
            Assert.True(voice.Playing);
            // Clearing the sfx group stops the voice loaded into it.
            engine.ClearGroup("sfx");
            Assert.False(voice.Playing);

            var tracksBefore = AudioTrack.Created.Length;
            engine.Play("tone");
            // The tone's peak is 12000; the mixer writes it scaled by 0.99.
            Assert.True(WaitFor(() => AudioTrack.Created.Skip(tracksBefore - 1).Any(t => t.Written.Any(s => s > 11000))));
            Assert.DoesNotContain(AudioTrack.Created.SelectMany(t => t.Written), s => s > 12000);

            // Sounds loaded on demand have no group, so one does not stop another.
            var tick = (AudioVoice)engine.Play("tick");
            var tock = (AudioVoice)engine.Play("tock");
            Assert.True(tick.Playing && tock.Playing);
            // The engine's output is paused before the separate mixer below starts.
            engine.PauseOutput();

            // Paused and resumed at once, the mixer plays one stream at its sample rate's pace.
            var output = new DynamicOutput(Droid.AudioEngine.SampleRate);
            Thread.Sleep(200);
            output.Pause();
            output.Resume();
            Thread.Sleep(200);
            var track = AudioTrack.Created.Last();
            var written = track.Written.Length;
            Thread.Sleep(500);
            // In 500 ms the mixer writes about SampleRate / 2 samples. The upper bound allows two
            // 4096-sample buffers more, and the lower bound of 1 shows the stream resumed after
            // the pause.
            Assert.InRange(track.Written.Length - written, 1, Droid.AudioEngine.SampleRate / 2 + 2 * 4096);
            output.Pause();
        }

        [Fact]
        public void MicrophoneDetectsAVoiceAndCompletesItInSilence()
        {
            IoC.RegisterSingleton<IAudioEngine>(new NoAudioEngine());
            var microphone = new Microphone();
            var heard = new System.Collections.Generic.List<string>();
            MicrophoneData? voice = null;
            var handler = new Core.EventHandler();
            handler.Listen<object>(MicrophoneData.MicrophoneVoiceDetect, _ => heard.Add("detect"));
            handler.Listen<MicrophoneData>(MicrophoneData.MicrophoneVoiceComplete, data => { heard.Add("complete"); voice = data; });

            // A quarter second of silence, then half a second of a loud tone.
            var pcm = new byte[44100 * 3 / 4 * 2];
            for (var i = 44100 / 4; i < pcm.Length / 2; i++)
                BitConverter.GetBytes((short)(16000 * Math.Sin(i * 0.06))).CopyTo(pcm, i * 2);
            EventDispatch.SharedInstance().DispatchDeferred();
            // Ignoring turned off leaves detection on.
            microphone.SetIgnoreEnabled(false);
            AudioRecord.Hear(pcm);
            try
            {
                Assert.True(WaitFor(() => voice != null, 10000));
                Assert.Equal(new[] { "detect", "complete" }, heard);
                // The completed voice must hold more than the half second of tone, 22050 samples.
                Assert.True(voice.Value.samples.Length > 44100 / 2);
            }
            finally
            {
                handler.Dispose();
                EventDispatch.SharedInstance().DispatchDeferred();
                microphone.Dispose();
            }
        }

        /// <summary>
        /// Builds the bytes of a minimal font file whose only varying byte is the style value. It
        /// is written once with 0 and once with 1.
        /// </summary>
        static byte[] Font(int macStyle)
        {
            var font = new byte[12 + 16 + 54];
            font[1] = 1;
            font[5] = 1;
            Encoding.ASCII.GetBytes("head").CopyTo(font, 12);
            font[12 + 11] = 28;
            font[12 + 15] = 54;
            font[28 + 45] = (byte)macStyle;
            return font;
        }

        [Fact]
        public void TypefaceFamilyFromAssetsGivesTypefacePerStyle()
        {
            var fonts = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets", "fonts");
            Directory.CreateDirectory(fonts);
            File.WriteAllBytes(Path.Combine(fonts, "Regular.ttf"), Font(0));
            File.WriteAllBytes(Path.Combine(fonts, "Bold.ttf"), Font(1));

            // Both files are read through the app's assets into a family named Game.
            TypefaceManager.CreateFamilyFromAssets("Game", Application.Context.Assets, new[] { "fonts/Regular.ttf", "fonts/Bold.ttf" });

            Assert.Equal(TypefaceStyle.Bold, TypefaceManager.TypefaceFromFamily("Game", TypefaceStyle.Bold).Style);
            var regular = TypefaceManager.TypefaceFromFamily("Game");
            Assert.Equal(TypefaceStyle.Normal, regular.Style);
            // The family has no italic face, so Italic falls back to the regular one. An unknown
            // family gets Android's default typeface for the style.
            Assert.Same(regular, TypefaceManager.TypefaceFromFamily("Game", TypefaceStyle.Italic));
            Assert.Same(Typeface.DefaultFromStyle(TypefaceStyle.Italic), TypefaceManager.TypefaceFromFamily("Other", TypefaceStyle.Italic));
        }

        [Fact]
        public void CameraCaptureStartsImageCaptureIntoThePicturesFolder()
        {
            var activity = (Activity)Xamarin.Forms.Forms.Context;
            var camera = new Droid.Camera();
            // Capture is called the way an event handler would be, with a null sender.
            camera.Capture(null, EventArgs.Empty);

            var intent = activity.StartedIntents.Last();
            // The last intent the activity started must be the image capture, and its output URI
            // must be Camera.file, inside a MillipedePhotos folder under Pictures.
            Assert.Equal("android.media.action.IMAGE_CAPTURE", intent.Action);
            var output = (Android.Net.Uri)intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput);
            Assert.Equal(Droid.Camera.file.AbsolutePath, output.Path);
            Assert.StartsWith(Path.Combine(Path.GetTempPath(), "sdcard", "Pictures", "MillipedePhotos"), output.Path);
        }

        [Fact]
        public void TransitionLayoutMovesByFractionsOfItsSize()
        {
            var layout = new TransitionLayout(Application.Context);
            layout.Layout(0, 0, 400, 600);
            layout.setXFraction(0.25f);
            layout.setYFraction(0.5f);

            // After layout at 400 by 600, the fractions place the view at 0.25 × 400 = 100 and 0.5
            // × 600 = 300, and the getters return the fractions as set.
            Assert.Equal(100f, layout.GetX());
            Assert.Equal(300f, layout.GetY());
            Assert.Equal(0.25f, layout.getXFraction());
            Assert.Equal(0.5f, layout.getYFraction());
        }
    }
}
