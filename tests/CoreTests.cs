/*
 * Exercises the parts of Millipede.Core that run without a GL host: easing tables, frame-scheduled
 * actions and coroutines, event dispatch and the touch areas, parallax and pathfinding built on
 * it, geometry and math helpers, screen fitting, the Database wrapper over a temporary file,
 * logging, audio sample effects, states, orientation flags and small helpers. Most tests give the
 * object under test its own new EventDispatch. The events test pushes a shared instance and pops
 * it in finally, so the shared one seen afterwards is another object. Each test drives the code
 * with fixed inputs and compares exact results.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Millipede.Core;
using RALTAVIO;
using Xunit;
using EventHandler = Millipede.Core.EventHandler;

namespace Millipede.Tests
{
    /// <summary>
    /// The jobs of Millipede.Core that need no GL host.
    /// </summary>
    public class CoreTests
    {
        [Fact]
        public void EasingTablesRunFromZeroToOne()
        {
            // Linear(5) steps by 1 / (5 − 1) = 0.25, so the table holds both ends, 0 and 1.
            Assert.Equal(new[] { 0f, .25f, .5f, .75f, 1f }, EasingFuncs.Linear(5));
            foreach (var curve in new[] { EasingFuncs.SinEaseIn(10), EasingFuncs.SinEaseOut(10), EasingFuncs.SinEaseInOut(10), EasingFuncs.CubicEaseInOut(10), EasingFuncs.BounceEaseOut(10), EasingFuncs.ElasticEaseOut(10) })
            {
                Assert.Equal(10, curve.Length);
                // Each curve must start at 0 and end at 1 to four decimal places, whatever it does
                // in between.
                Assert.Equal(0f, curve.First(), 4);
                Assert.Equal(1f, curve.Last(), 4);
            }
        }

        [Fact]
        public void FrameDispatchRunsActionsOnTheirFrames()
        {
            var dispatch = new FrameDispatch();
            var ran = new List<string>();
            // Repeat(3, …) runs its action on each of the next three updates, and InFrames(3, …)
            // runs its action once, on the third. On frame 3, f comes before g, in the order they
            // were added, and frame 4 runs nothing.
            dispatch.InFrames(3, () => ran.Add("f"));
            dispatch.Repeat(3, () => ran.Add("g"));
            for (var frame = 1; frame <= 4; frame++)
            {
                dispatch.Update();
                ran.Add(frame.ToString());
            }
            Assert.Equal(new[] { "g", "1", "g", "2", "f", "g", "3", "4" }, ran);
        }

        /// <summary>
        /// A coroutine whose first step yields null. Both Coroutine and CoroutineManager reject it
        /// with InvalidOperationException when they step it.
        /// </summary>
        static IEnumerator<IYield> YieldsNull()
        {
            yield return null;
        }

        [Fact]
        public void CoroutinesAndYieldsRefuseWhatTheyCannotStep()
        {
            Assert.Throws<ArgumentNullException>(() => new Coroutine(null));
            // A count of zero frames and a wait of 0.001 s are refused when the yield is created,
            // before any coroutine steps it.
            Assert.Throws<ArgumentException>(() => Coroutine.YieldForFrames(0));
            Assert.Throws<ArgumentException>(() => Coroutine.YieldForSeconds(0.001));
            Assert.Throws<InvalidOperationException>(() => new Coroutine(YieldsNull()).StepAndCheckCompletion());

            var manager = new CoroutineManager();
            manager.AddCoroutine(YieldsNull());
            // AddCoroutine accepts the coroutine; the null yield fails only when Update steps it.
            Assert.Throws<InvalidOperationException>(() => manager.Update());
        }

        [Fact]
        public void EventsReachListenersAndListenerCountsAreAnnounced()
        {
            // A fresh shared instance keeps these listeners away from other tests. The finally
            // pops it to bring back the previous one.
            EventDispatch.PushSharedInstance();
            var shared = EventDispatch.SharedInstance();
            try
            {
                var handler = new EventHandler();
                var scores = new List<int>();
                var counts = new List<int>();
                // The filter keeps only changes to the SCORE listener count, so counts must
                // collect 1 after Listen and 0 after Unlisten.
                handler.Listen<ListenerEventData>(ListenerEventData.ListenersChanged, d => { if (d.eventName == "SCORE") counts.Add(d.listenerCount); });
                handler.Listen<int>("SCORE", scores.Add);

                Assert.True(shared.HasListener());
                // Dispatch delivers at once. Defer queues the value until DispatchDeferred runs,
                // so 6 shows up only after the flush.
                handler.Dispatch("SCORE", 5);
                shared.Defer("SCORE", 6);
                Assert.Equal(new[] { 5 }, scores);
                shared.DispatchDeferred();
                Assert.Equal(new[] { 5, 6 }, scores);

                handler.Unlisten("SCORE");
                // With the queue flushed after Unlisten, a later dispatch of 7 must still reach no
                // SCORE listener.
                shared.DispatchDeferred();
                handler.Dispatch("SCORE", 7);
                Assert.Equal(new[] { 5, 6 }, scores);
                Assert.Equal(new[] { 1, 0 }, counts);
            }
            finally
            {
                EventDispatch.PopSharedInstance();
            }
            // After the pop, SharedInstance returns something other than the instance this test
            // pushed.
            Assert.NotSame(shared, EventDispatch.SharedInstance());
        }

        /// <summary>
        /// Sends a touch with id 1. The phase string is also the event name, and point repeats x
        /// and y.
        /// </summary>
        static void Touch(EventDispatch dispatch, string phase, float x, float y, double time = 0)
        {
            dispatch.Dispatch(phase, new TouchData { id = 1, x = x, y = y, point = new PointF(x, y), phase = phase, time = time });
        }

        [Fact]
        public void TouchAreaFollowsATouchThatStartsInsideIt()
        {
            var dispatch = new EventDispatch();
            // The 50 by 50 rect is offset by the parent's (100, 100), so in dispatch coordinates
            // it spans 100 to 150 on both axes.
            var area = TouchArea.Rect(new DisplayObject { X = 100, Y = 100 }, new RectangleF(0, 0, 50, 50), dispatch);
            var events = new List<string>();
            area.OnTouchDown += a => events.Add("down");
            area.OnTouchMove += a => events.Add("move " + a.DragDistance.Value.X);
            area.OnTouchUp += a => events.Add("up");

            // This down and up at (10, 10) fall outside the placed rect and raise no event.
            Touch(dispatch, EventDispatchCore.EventNameTouchDown, 10, 10);
            Touch(dispatch, EventDispatchCore.EventNameTouchUp, 10, 10);
            Touch(dispatch, EventDispatchCore.EventNameTouchDown, 110, 110);
            // The move from 110 to 130 gives a DragDistance X of 20, measured from the point where
            // the touch went down.
            Touch(dispatch, EventDispatchCore.EventNameTouchMove, 130, 110);
            Assert.True(area.IsTouched);
            Touch(dispatch, EventDispatchCore.EventNameTouchUp, 130, 110);

            Assert.Equal(new[] { "down", "move 20", "up" }, events);
            Assert.False(area.IsTouched);
        }

        [Fact]
        public void HigherPrecedenceAreaBlocksTheOneBelow()
        {
            var dispatch = new EventDispatch();
            var parent = new DisplayObject();
            var below = TouchArea.Rect(parent, new RectangleF(0, 0, 100, 100), dispatch);
            var above = TouchArea.Polygon(parent, new Polygon(0, 0, 50, 0, 50, 50, 0, 50), dispatch);
            // Both shapes contain (25, 25). With precedence given to above, below ignores the
            // touch there. At (75, 75), outside the 50 by 50 polygon, below takes it.
            below.GivePrecedenceToTouchArea(above);

            Touch(dispatch, EventDispatchCore.EventNameTouchDown, 25, 25);
            Assert.True(above.IsTouched);
            Assert.False(below.IsTouched);
            // The touch on above is released before the next touch goes down.
            Touch(dispatch, EventDispatchCore.EventNameTouchUp, 25, 25);

            Touch(dispatch, EventDispatchCore.EventNameTouchDown, 75, 75);
            Assert.False(above.IsTouched);
            Assert.True(below.IsTouched);
        }

        [Fact]
        public void ParallaxMovesLayersByTheirScalarWithinItsBounds()
        {
            var dispatch = new EventDispatch();
            // Offsets on X may range from −200 to 0.
            var parallax = new Parallax(new RectangleF(0, 0, 400, 300), dispatch) { Enabled = true, MinOffsetX = -200, MaxOffsetX = 0 };
            var far = new DisplayObject { X = 10 };
            // A layer moves by offset × scalar from its starting X. For far, −100 × 0.5 = −50 from
            // 10 gives −40. The near layer, at scalar 1 from 0, ends at −100.
            parallax.AddLayer(far, 0.5f, 0f);
            // AddLayer returns the layer, and the layer's DisplayObject is the object that was
            // passed in.
            var near = parallax.AddLayer(new DisplayObject(), 1f, 0f);

            parallax.OffsetXBy(-100);
            parallax.Update();
            Assert.Equal(-40f, far.X);
            Assert.Equal(-100f, near.DisplayObject.X);

            // A drag of 300 to the left stops at the minimum offset.
            Touch(dispatch, EventDispatchCore.EventNameTouchDown, 350, 100);
            Touch(dispatch, EventDispatchCore.EventNameTouchMove, 200, 100);
            Touch(dispatch, EventDispatchCore.EventNameTouchMove, 50, 100);
            // The drag pushes the offset past −200, so OffsetX clamps there and far lands at 10 +
            // (−200 × 0.5) = −90.
            parallax.Update();
            Assert.Equal(-200f, parallax.OffsetX);
            Assert.Equal(-90f, far.X);
        }

        /// <summary>
        /// Builds a 3 by 3 grid of nodes spaced 10 apart, covering (0, 0) to (20, 20). The diagonal
        /// flag decides whether slanted neighbours are linked.
        /// </summary>
        static Pathfinding Grid(bool diagonal)
        {
            var nodes = new List<DisplayObject>();
            for (var y = 0; y < 3; y++)
                for (var x = 0; x < 3; x++)
                    nodes.Add(new DisplayObject { X = x * 10, Y = y * 10 });
            return new Pathfinding(nodes, 10, 10, 1, diagonal);
        }

        [Fact]
        public void PathfindingCrossesTheGridAroundDisabledNodes()
        {
            var straight = Grid(false);

            // Without diagonals, the path runs along the top row and down the right column, five
            // points. With diagonals, it cuts through the centre in three.
            Assert.Equal(new[] { new PointF(0, 0), new PointF(10, 0), new PointF(20, 0), new PointF(20, 10), new PointF(20, 20) }, straight.FindPath(0, 0, 20, 20));
            Assert.Equal(new[] { new PointF(0, 0), new PointF(10, 10), new PointF(20, 20) }, Grid(true).FindPath(0, 0, 20, 20));

            // With the middle row's nodes off, nothing joins the top row to the bottom one.
            foreach (var x in new[] { 0, 10, 20 })
                straight.Disable(new PointF(x, 10));
            // When no route exists, FindPath returns null rather than an empty path.
            Assert.Null(straight.FindPath(0, 0, 0, 20));

            // A far node later in the list leaves (64,6) linked to its nearer left neighbour.
            var far = new Pathfinding(new[] { new PointF(0, 0), new PointF(-10, 12), new PointF(64, 6) }.Select(p => new DisplayObject { Position = p }).ToList(), 80, 80, 10, false);
            // The expected path is a single hop from (64, 6) straight to (0, 0).
            Assert.Equal(new[] { new PointF(64, 6), new PointF(0, 0) }, far.FindPath(64, 6, 0, 0));
        }

        [Fact]
        public void CatmullRomPassesThroughItsNodes()
        {
            // With only two nodes, the curve runs straight between them, so t = 0.5 lands on the
            // midpoint (5, 0).
            var curve = new CatmullRom(new[] { new PointF(0, 0), new PointF(10, 0) });
            Assert.Equal(new PointF(0, 0), curve.interpolate(0));
            Assert.Equal(new PointF(5, 0), curve.interpolate(0.5f));
            Assert.Equal(new PointF(10, 0), curve.interpolate(1));
        }

        [Fact]
        public void PolygonAndCircleContainPointsInsideOnly()
        {
            var triangle = new Polygon(0, 0, 10, 0, 0, 10);
            Assert.True(triangle.Contains(2, 2));
            // (8, 8) lies past the hypotenuse x + y = 10, so it is outside the triangle.
            Assert.False(triangle.Contains(8, 8));

            var circle = new Circle(5, 5, 2);
            Assert.True(circle.Contains(6, 6));
            // (6, 6) is about 1.41 from the centre, inside radius 2. (7, 7) is about 2.83 from it,
            // outside.
            Assert.False(circle.Contains(7, 7));
        }

        [Fact]
        public void MilliMathWrapsInterpolatesClampsAndDrawsInRange()
        {
            // Normalize wraps into the range: −190 + 360 = 170 for −180 to 180, and −1 + 10 = 9
            // for 0 to 10.
            Assert.Equal(170, MilliMath.Normalize(-190.0, -180, 180));
            Assert.Equal(9, MilliMath.Normalize(-1, 0, 10));
            // Mod gives a non-negative result for a negative operand: −1 mod 3 is 2.
            Assert.Equal(2, MilliMath.Mod(-1, 3));
            Assert.Equal(5f, MilliMath.Lerp(0f, 10f, 0.5f));
            Assert.Equal(0.25f, MilliMath.InverseLerp(0f, 8f, 2f));
            // LerpDegrees goes the short way across 0, so halfway from 350 to 10 is 0 or 360. The
            // % 360 accepts either.
            Assert.Equal(0f, MilliMath.LerpDegrees(350f, 10f, 0.5f) % 360f, 3);
            Assert.Equal(10f, MilliMath.Clamp(12f, 0f, 10f));
            Assert.Equal(90, MilliMath.Degrees(Math.PI / 2), 6);
            // π maps to −180 and not 180, so the result range includes −180 and leaves out 180.
            Assert.Equal(-180, MilliMath.Degrees(Math.PI), 6);
            Assert.Equal(5f, MilliMath.Distance(new PointF(0, 0), new PointF(3, 4)));
            for (var i = 0; i < 100; i++)
            {
                // RandomInt(3) must stay in 0 to 2, so its upper bound is never returned.
                // RandomFloat must stay within 2 to 4.
                Assert.InRange(MilliMath.RandomInt(3), 0, 2);
                Assert.InRange(MilliMath.RandomFloat(2f, 4f), 2f, 4f);
            }
        }

        [Fact]
        public void ScreenFitStrategiesMapScreenToLogical()
        {
            // ScaleToFit takes the smaller ratio: min(1920 / 1024, 1080 / 768) = min(1.875,
            // 1.40625). The content is then 1440 wide, centred with (1920 − 1440) / 2 = 240 on
            // each side, so screen x 240 to 1680 maps to logical 0 to 1024.
            var fit = ScreenFit.FitToScreen(1024, 768, 1920, 1080, ScreenFit.ScreenFitStrategy.ScaleToFit);
            Assert.Equal(1.40625f, fit.ContentScale);
            Assert.Equal(new Point(240, 0), fit.PhysicalOffset);
            Assert.Equal(new PointF(0, 0), fit.ScreenToLogical(240, 0));
            Assert.Equal(new PointF(1024, 768), fit.ScreenToLogical(1680, 1080));
            Assert.Equal("_x1", fit.DefaultAssetSuffix);

            var fill = ScreenFit.FitToScreen(1024, 768, 1920, 1080, ScreenFit.ScreenFitStrategy.ScaleToFill);
            // ScaleToFill takes the larger ratio, 1.875. Height 768 × 1.875 = 1440 overflows 1080,
            // which pushes the offset up to a negative Y.
            Assert.Equal(1.875f, fill.ContentScale);
            Assert.Equal("_x2", fill.DefaultAssetSuffix);
            Assert.True(fill.PhysicalOffset.Y < 0);

            var adapt = ScreenFit.FitToScreen(1024, 768, 1920, 1080, ScreenFit.ScreenFitStrategy.AdaptToFill);
            // AdaptToFill keeps the height at 768 and widens the logical width to 768 × 1920 /
            // 1080 ≈ 1365, so no offset is needed.
            Assert.Equal(new Size(1365, 768), adapt.LogicalSize);
            Assert.Equal(Point.Empty, adapt.PhysicalOffset);

            var view = fit.CreateView();
            // The view reports the logical size as ScreenDimensions and the device's size as
            // PhysicalSize.
            Assert.Equal(new Size(1024, 768), view.ScreenDimensions);
            Assert.Equal(new Size(1920, 1080), view.PhysicalSize);
        }

        [Fact]
        public void DatabaseStoresQueriesAndRollsBack()
        {
            // Each run uses a new file in the temp folder, which is deleted after the using block
            // has closed the database.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sqlite");
            using (var db = new Database(path))
            {
                db.Execute("CREATE TABLE scores (name TEXT PRIMARY KEY, score INTEGER)");
                Assert.True(db.HasTable("scores"));
                db.Insert("scores", new { name = "ann", score = 10 });
                // This name, with its quote and SQL text, must come back unchanged and the table
                // must survive. The test passes only if Insert keeps values out of the statement
                // text.
                db.Insert("scores", new { name = "bob'; DROP TABLE scores; --", score = 30 });
                db.Insert("scores", new { name = "cy", score = 20 });
                db.Update("scores", new { score = 15 }, new { name = "ann" });
                // Upsert on an existing name replaces cy's score, and the table still has three
                // rows.
                db.Upsert("scores", new { name = "cy", score = 25 });

                // Columns come back in the order named, so GetString(0) is the name and GetInt(1)
                // is the score, sorted high to low.
                var names = db.SelectList("scores", q => q.GetString(0) + "=" + q.GetInt(1), "name, score", orderBy: "score DESC");
                Assert.Equal(new[] { "bob'; DROP TABLE scores; --=30", "cy=25", "ann=15" }, names);
                // SelectQuery leaves stepping to the callback, which calls Step before reading the
                // first row.
                Assert.Equal(25, db.SelectQuery("scores", q => { q.Step(); return q.GetInt(0); }, "score", new { name = "cy" }));

                db.Delete("scores", new { name = "ann" }, 1);
                // @min is bound from the min property of the parameter object. With ann deleted,
                // the count is 2.
                Assert.Equal(2, db.Query("SELECT COUNT(*) FROM scores WHERE score > @min", new { min = 0 }, q => q.IntValue()));

                // When the action throws, Transaction rolls back the insert and lets the exception
                // out, so the count afterwards is still 2.
                Assert.Throws<InvalidOperationException>(() => db.Transaction(() =>
                {
                    db.Insert("scores", new { name = "dee", score = 40 });
                    throw new InvalidOperationException();
                }));
                Assert.Equal(2, db.Query("SELECT COUNT(*) FROM scores", null, q => q.IntValue()));

                // Integers are stored as integers: exactly, and as text without a decimal point.
                db.Execute("CREATE TABLE stamps (ticks INTEGER, label TEXT)");
                db.Insert("stamps", new { ticks = 9007199254740993L, label = 5 });
                Assert.Equal("9007199254740993 5", db.Query("SELECT ticks, label FROM stamps", null, q => { q.Step(); return q.GetLong(0) + " " + q.GetString(1); }));
            }
            File.Delete(path);
        }

        [Fact]
        public void LoggerPrintsCallsAtOrAboveItsLevel()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // The console is swapped for a writer to capture the output, and it is put back in
            // finally even if logging throws.
            Console.SetOut(output);
            try
            {
                var logger = new Logger("Game", Logger.Levels.Info);
                // W prints because it ranks at or above Info, and D does not. The regex accepts
                // exactly one line: a time with milliseconds, the letter, the logger name joined
                // to the tag, then the formatted message.
                logger.W(".net", "slow {0}", 3);
                logger.D(".net", "hidden");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d\d\d W/ Game\.net slow 3\r?\n$", output.ToString());
        }

        [Fact]
        public void AudioEffectsTransformSamples()
        {
            var samples = new[] { 0.25f, -0.5f, 0.1f };
            // Normalise scales by 1 / the largest magnitude. That magnitude is 0.5 here, so every
            // sample doubles.
            AudioEffects.Normalise(ref samples);
            Assert.Equal(new[] { 0.5f, -1f, 0.2f }, samples);

            var clipped = new[] { 0.25f, -4f };
            AudioEffects.SoftClip(ref clipped, 1f, 2f);
            Assert.Equal(new[] { 1f, -4f }, clipped);

            var faded = Enumerable.Repeat(1f, 8).ToArray();
            AudioEffects.FadeIn(ref faded, 4);
            AudioEffects.FadeOut(ref faded, 4);
            // Both fades use a squared ramp over 4 samples: (i / 4)² gives 0, 0.0625, 0.25 and
            // 0.5625 on the way in, mirrored on the way out.
            Assert.Equal(new[] { 0f, 0.0625f, 0.25f, 0.5625f, 0.5625f, 0.25f, 0.0625f, 0f }, faded);

            var delayed = new[] { 1f, 1f, 1f };
            AudioEffects.RollOffHighs(ref delayed);
            Assert.Equal(new[] { 0f, 0.5f, 0.75f }, delayed);
        }

        [Fact]
        public void AnonStateCallsItsDelegates()
        {
            var calls = new List<string>();
            State<object> state = new AnonState<object>("idle", () => calls.Add("enter"), () => calls.Add("update"), () => calls.Add("exit"));
            state.Enter(null);
            state.Update(null);
            state.Exit(null);
            // An AnonState built with no delegates must accept Update without throwing or
            // recording a call.
            new AnonState<object>().Update(null);
            Assert.Equal(new[] { "enter", "update", "exit" }, calls);
        }

        [Fact]
        public void InterfaceOrientationFlagsAnswerEachQuestion()
        {
            var landscape = InterfaceOrient.Orientations.UpsideDown | InterfaceOrient.Orientations.Landscape;
            Assert.True(InterfaceOrient.IsLandscape(landscape));
            Assert.False(InterfaceOrient.IsPortrait(landscape));
            Assert.True(InterfaceOrient.IsUpsideDown(landscape));
            var portrait = InterfaceOrient.Orientations.UpsideUp | InterfaceOrient.Orientations.Portrait;
            Assert.True(InterfaceOrient.IsPortrait(portrait));
            Assert.False(InterfaceOrient.IsLandscape(portrait) || InterfaceOrient.IsUpsideDown(portrait));
        }

        [Fact]
        public void HelpersShuffleCheckConvertAndReflect()
        {
            var list = Enumerable.Range(0, 50).ToList();
            list.Shuffle();
            var array = Enumerable.Range(0, 50).ToArray();
            array.Shuffle();
            // Shuffling works in place. Sorting afterwards must give back 0 to 49, so no element
            // is lost or repeated.
            Assert.Equal(Enumerable.Range(0, 50), list.OrderBy(i => i));
            Assert.Equal(Enumerable.Range(0, 50), array.OrderBy(i => i));

            // With no predicate, None is true for an empty sequence.
            Assert.True(new int[0].None());
            Assert.True(new[] { 1, 3 }.None(i => i % 2 == 0));
            Assert.False(new[] { 1, 2 }.None(i => i % 2 == 0));

            var time = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The UTC time and its seconds count must convert both ways.
            Assert.Equal(1577836800, UnixEpochUtils.UnixTimestamp(time));
            Assert.Equal(time, UnixEpochUtils.ToDateTime(1577836800));

            var fields = ObjectUtils.AsDictionary(new { name = "ann", score = 10 });
            Assert.Equal("ann", fields["name"]);
            // AsDictionary maps each property name to its value and keeps the value's type, so the
            // score stays an int.
            Assert.Equal(10, fields["score"]);
        }
    }
}
