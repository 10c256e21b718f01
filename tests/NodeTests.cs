/*
 * Tests the Millipede.Core jobs built on AppNode: the node tree, tweens, coroutines, buttons and
 * touch areas, gestures and the particle emitter. Each test starts a GameHost inside a using
 * block, so its GL context is let go before the next test starts. Most tests work through
 * host.Node, the AppNode whose Update the host's render callback calls each frame. Touches go
 * through host.Touch, which posts a MotionEvent in view pixels and then draws a frame, so each
 * touch's result can be checked right after the call.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Android.Views;
using Millipede.Core;
using RALTAVIO;
using Xunit;

namespace Millipede.Tests
{
    /// <summary>
    /// The jobs of Millipede.Core whose classes are AppNodes, on the stack that the example builds.
    /// </summary>
    public class NodeTests
    {
        [Fact]
        public void NodeTreeUpdatesRemovesAndKillsItsChildren()
        {
            using (var host = GameHost.Start())
            {
                // The child's view hangs under the parent's, and the parent's under the host's
                // node, so Remove and Dispose below have a parent to detach each view from.
                var parent = new AppNode();
                var child = parent.Add(new AppNode());
                parent.View.AddChild(child.View);
                host.Node.View.AddChild(parent.View);
                var ticks = 0;
                // A repeating dispatch and a tween, both owned by the child, show whether updating
                // only the parent reaches the child's jobs.
                child.Dispatch.Repeat(3, () => ticks++);
                var target = new DisplayObject();
                child.Tween(target, new { X = 100f }, EasingFuncs.Linear(5));

                // Only the parent is updated, so the tick seen here means Update runs down to the
                // child. Linear(5) puts X at 0 on its first update and 25 on its second, as the
                // trace in the tween test shows.
                parent.Update();
                Assert.Equal(1, ticks);
                parent.Update();
                Assert.Equal(25f, target.X);

                // After KillAll, one more update leaves X at 25, so the child's tween no longer
                // advances; the test expects ticks to read 2 at that point.
                parent.KillAll();
                parent.Update();
                Assert.Equal(2, ticks);
                Assert.Equal(25f, target.X);

                // Remove disposes the child, detaches its view and empties the parent's child
                // list; disposing the parent then detaches its own view from the host's node.
                parent.Remove(child);
                Assert.True(child.Disposed);
                Assert.Null(child.View.Parent);
                Assert.Empty(parent.Children);
                parent.Dispose();
                Assert.Null(parent.View.Parent);
            }
        }

        /// <summary>
        /// Calls Update the given number of times and records target.X after each call, so each
        /// expected array lists one value per update.
        /// </summary>
        static List<float> Run(AppNode node, DisplayObject target, int updates)
        {
            var values = new List<float>();
            for (var i = 0; i < updates; i++)
            {
                node.Update();
                values.Add(target.X);
            }
            return values;
        }

        [Fact]
        public void TweensMoveThroughTheirEasingAndRepeat()
        {
            using (var host = GameHost.Start())
            {
                var node = host.Node;
                var target = new DisplayObject();
                var completed = 0;
                // Linear(5) is five steps from 0 to 100, each 100 / 4 = 25 apart: the first update
                // sets the start value, the fifth the end, and the completion callback then runs
                // once.
                node.Tween(target, new { X = 100f }, EasingFuncs.Linear(5), onCompletion: () => completed++);
                Assert.Equal(new[] { 0f, 25f, 50f, 75f, 100f }, Run(node, target, 5));
                Assert.Equal(1, completed);

                // X goes back to 0 first, so the loop below starts from 0. Loop restarts at the
                // start value after the end, so Linear(3) gives 0, 50, 100 and then 0, 50 again.
                target.X = 0;
                node.Tween(target, new { X = 100f }, EasingFuncs.Linear(3), RepeatMode.Loop);
                Assert.Equal(new[] { 0f, 50f, 100f, 0f, 50f }, Run(node, target, 5));

                // overwrite replaces the looping tween on the same target, and the new one starts
                // from the current X, 50. PingPong runs 50, 25, 0, then back 0, 25, 50, then turns
                // again; each end value shows twice because the turn repeats it.
                node.Tween(target, new { X = 0f }, EasingFuncs.Linear(3), RepeatMode.PingPong, overwrite: true);
                Assert.Equal(new[] { 50f, 25f, 0f, 0f, 25f, 50f, 50f, 25f }, Run(node, target, 8));

                // After CancelAllTweens nothing moves X, so it keeps the 25 that the last
                // ping-pong step left.
                node.CancelAllTweens();
                Assert.Equal(new[] { 25f }, Run(node, target, 1));

                // A tween with no easing table ends on its first update without moving anything.
                node.Tween(target, new { X = 0f });
                Assert.Equal(new[] { 25f, 25f }, Run(node, target, 2));

                // An int property takes the eased value; completing its tweens lets a completion
                // callback tween it again.
                var manager = new TweenManager();
                // Linear(4) from 0 to 10 steps by 10 / 3, so the second update gives about 3.33,
                // which lands in the int as 3. CompleteTweensOf jumps to the end value 10 and runs
                // the completion callback, whose new tween makes HasTween true.
                var score = new Score();
                manager.Tween(score, new { Value = 10 }, EasingFuncs.Linear(4), onCompletion: () => manager.Tween(score, new { Value = 0 }, EasingFuncs.Linear(2)));
                manager.Update();
                manager.Update();
                Assert.Equal(3, score.Value);
                manager.CompleteTweensOf(score);
                Assert.Equal(10, score.Value);
                Assert.True(manager.HasTween(score));
            }
        }

        /// <summary>
        /// A plain class with an int property, for the tween path that writes eased values into an
        /// int.
        /// </summary>
        class Score
        {
            public int Value { get; set; }
        }

        [Fact]
        public void CoroutineResumesAfterEachYield()
        {
            using (var host = GameHost.Start())
            {
                var node = host.Node;
                var steps = new List<string>();
                var ready = false;
                var target = new DisplayObject();

                // A local iterator: each yield hands control back until its wait is over, and each
                // steps entry shows how far the body got.
                IEnumerator<IYield> Body()
                {
                    steps.Add("start");
                    yield return Coroutine.YieldForFrames(2);
                    steps.Add("frames");
                    yield return Coroutine.YieldCondition(() => ready);
                    steps.Add("condition");
                    yield return Coroutine.YieldTween(node.Tween(target, new { X = 1f }, EasingFuncs.Linear(2)));
                    steps.Add("tween");
                    yield return Coroutine.YieldForSeconds(1 / 30.0);
                    steps.Add("seconds");
                    yield return Coroutine.YieldCancel;
                    steps.Add("never");
                }

                // The test reads steps only after updates: after the first, the body has run up to
                // the two-frame wait.
                var coroutine = node.AddCoroutine(Body());
                node.Update();
                Assert.Equal(new[] { "start" }, steps);
                node.Update();
                Assert.Equal(new[] { "start", "frames" }, steps);
                // The third update finds ready false, so the body stays at the condition; it
                // passes on the update after ready is set.
                node.Update();
                ready = true;
                node.Update();
                Assert.Equal("condition", steps.Last());
                // Six more updates cover the two-step tween and the 1/30 second wait; YieldCancel
                // then sets cancelled, and the line after it never runs.
                for (var i = 0; i < 6; i++)
                    node.Update();
                Assert.Equal(new[] { "start", "frames", "condition", "tween", "seconds" }, steps);
                Assert.True(coroutine.cancelled);
            }
        }

        [Fact]
        public void ButtonRunsOnceForATouchDownAndUpOverIt()
        {
            using (var host = GameHost.Start())
            {
                var pressed = 0;
                // The button is loaded at (640, 320) in a 1024x768 view at scale 1, so touches at
                // (700, 380) land on it and (100, 100) misses it.
                var button = host.Node.AddButton(host.Load("button", 640, 320), () => pressed++);
                host.Frame();

                host.Touch(MotionEventActions.Down, 100, 100);
                host.Touch(MotionEventActions.Up, 100, 100);
                Assert.Equal(0, pressed);

                host.Touch(MotionEventActions.Down, 700, 380);
                host.Touch(MotionEventActions.Up, 700, 380);
                Assert.Equal(1, pressed);

                // A touch that goes down on the button but moves off and ends at (950, 700) does
                // not press it.
                host.Touch(MotionEventActions.Down, 700, 380);
                host.Touch(MotionEventActions.Move, 950, 700);
                host.Touch(MotionEventActions.Up, 950, 700);
                Assert.Equal(1, pressed);

                // The button keeps the first finger (id 0) when a second comes down on it; in one
                // move of both, each area follows its own finger.
                var other = host.Node.AddTouchArea(host.Load("button", 200, 320));
                // Android keeps the pointer index in the action bits above the low eight, so 0x100
                // marks pointer index 1, the second finger.
                const MotionEventActions second = (MotionEventActions)0x100;
                host.Touch(MotionEventActions.Down, 700, 380);
                // The second finger comes down on the button and lifts again while the first stays
                // down; the count stays at 1 because the button follows finger 0.
                host.Touch(MotionEventActions.PointerDown | second, 700, 380, 710, 390);
                host.Touch(MotionEventActions.PointerUp | second, 700, 380, 710, 390);
                Assert.Equal(1, pressed);
                // The second finger now lands at (260, 380), on the other area loaded at (200,
                // 320). In the move, finger 0 goes from (700, 380) to (720, 390), a drag of (20,
                // 10), and finger 1 goes from (260, 380) to (240, 370), a drag of (-20, -10).
                host.Touch(MotionEventActions.PointerDown | second, 700, 380, 260, 380);
                host.Touch(MotionEventActions.Move, 720, 390, 240, 370);
                Assert.Equal(new PointF(20, 10), button.TouchDownArea.DragDistance);
                Assert.Equal(new PointF(-20, -10), other.DragDistance);
                // Finger 0 lifts at (720, 390), still over the button, so this release counts as a
                // press.
                host.Touch(MotionEventActions.PointerUp | second, 720, 390, 240, 370);
                host.Touch(MotionEventActions.Up, 720, 390);
                Assert.Equal(2, pressed);

                // A disabled button ignores a full down and up over it.
                button.Enabled = false;
                host.Touch(MotionEventActions.Down, 700, 380);
                host.Touch(MotionEventActions.Up, 700, 380);
                Assert.Equal(2, pressed);
            }
        }

        [Fact]
        public void GesturesTellATapFromADrag()
        {
            using (var host = GameHost.Start())
            {
                // DragTolleranceMinDistance is set to 10 pixels, the line between a tap and a drag
                // in this test.
                var gestures = GestureHandler.Create(host.Node, host.Node.AddTouchArea(host.Load("button", 640, 320)));
                gestures.DragTolleranceMinDistance = 10;
                var seen = new List<string>();
                GestureHandler.GestureHandlerDelegate tap = (g, p) => seen.Add("tap");
                gestures.Tap += tap;
                gestures.Drag += (g, p) => seen.Add("drag");
                gestures.End += (g, p) => seen.Add("end");
                host.Frame();

                // Down at (700, 380) and up at (702, 381) move less than 10 pixels, so the handler
                // reports a tap and then End.
                host.Touch(MotionEventActions.Down, 700, 380);
                host.Touch(MotionEventActions.Up, 702, 381);
                Assert.Equal(new[] { "tap", "end" }, seen);

                // A drag ends with End whether or not a Tap handler is set.
                seen.Clear();
                // Removing a handler takes the same delegate instance, which is why tap was kept
                // in a variable. Each move here is (40, 40), past the 10 pixel tolerance, so each
                // move raises Drag, and Up raises End.
                gestures.Tap -= tap;
                host.Touch(MotionEventActions.Down, 660, 340);
                host.Touch(MotionEventActions.Move, 700, 380);
                host.Touch(MotionEventActions.Move, 740, 420);
                host.Touch(MotionEventActions.Up, 740, 420);
                Assert.Equal(new[] { "drag", "drag", "end" }, seen);
            }
        }

        [Fact]
        public void ParticleEmitterEmitsAtItsRateAndParticlesExpire()
        {
            using (var host = GameHost.Start())
            {
                // Loading a template loads the example library, which TextureImage("red") reads
                // from.
                host.Load("red", 0, 0);
                // Start and end scale and alpha are equal, so only the emitter's rate and the 0.1
                // second lifespan decide how many particles exist.
                var config = ParticleEmitterConfig.WithJSONString("{\"Lifespan\": 0.1,\n \"StartScale\": 1, \"EndScale\": 1, \"StartAlpha\": 1, \"EndAlpha\": 1}").Value;
                // 20 a second is one every 3 frames; each lives 6 frames.
                var emitter = new ParticleEmitter(new[] { host.Commander.LibraryManager.TextureImage("red") }, config, 20);
                host.Node.Add(emitter);
                emitter.Start();

                // The first update emits one particle, and by the fourth a second has come three
                // frames later. After that one is emitted every 3 frames and each expires after 6,
                // so the count holds at 2.
                emitter.Update();
                Assert.Single(emitter.View.Children);
                emitter.Update();
                emitter.Update();
                emitter.Update();
                Assert.Equal(2, emitter.View.Children.Count);
                for (var i = 0; i < 20; i++)
                    emitter.Update();
                Assert.Equal(2, emitter.View.Children.Count);

                // Burst adds its five particles at once, giving 7. After Stop no new ones come,
                // and eight updates outlast the 6-frame lifespan of all of them.
                emitter.Burst(5);
                Assert.Equal(7, emitter.View.Children.Count);
                emitter.Stop();
                for (var i = 0; i < 8; i++)
                    emitter.Update();
                Assert.Empty(emitter.View.Children);
            }
        }
    }
}
