using System.Drawing;
using System.Linq;
using Android.Views;
using Millipede.Core;
using Xunit;

namespace Millipede.Tests
{
    public class TrayTests
    {
        [Fact]
        public void TrayPlacesItemsScrollsToItsFarEndAndLetsAnItemBeDraggedOut()
        {
            using (var host = GameHost.Start())
            {
                // A 400x100 strip at (0, 600); six items 100 apart from a 40 padding make 580 of
                // content, so it scrolls 180.
                var tray = new Tray(new PointF(0, 600), new PointF(0, 800), new SizeF(400, 100), 40, 100, 50);
                host.Node.Add(tray);
                host.Node.View.AddChild(tray.View);
                var items = Enumerable.Range(0, 6).Select(i => new TrayItem(host.Load("red", 0, 0), host.Node.View)).ToList();
                items.ForEach(tray.AddItem);
                tray.ChangeState(Tray.TrayState.Active);

                Assert.Equal(new[] { 40f, 140f, 240f, 340f, 440f, 540f }, items.Select(i => i.View.X));
                Assert.Equal(-180f, tray.ScrollBehaviour.MaxScroll.X);

                // A drag 400 to the left goes 220 past the end, stretched to 15% of that.
                host.Touch(MotionEventActions.Down, 300, 620);
                for (var x = 200; x >= -100; x -= 100)
                    host.Touch(MotionEventActions.Move, x, 620);
                Assert.Equal(-213f, tray.ScrollContentParentMasked.X, 3);
                host.Touch(MotionEventActions.Up, -100, 620);
                for (var frame = 0; frame < 60; frame++)
                    host.Frame();
                Assert.Equal(-180f, tray.ScrollContentParentMasked.X);

                // The third item now sits at 240 - 180 = 60; dragging it upwards takes it out.
                var events = new System.Collections.Generic.List<string>();
                items[2].DragStarted += item => events.Add("started");
                items[2].DragMoved += item => events.Add("moved");
                items[2].DragEnded += (item, enabled) => events.Add("ended");
                items[2].DragOffset = new PointF(0, -30);
                host.Touch(MotionEventActions.Down, 76, 666);
                host.Touch(MotionEventActions.Move, 76, 600);
                var start = items[2].ItemStartPosition;
                host.Touch(MotionEventActions.Move, 76, 500);
                host.Touch(MotionEventActions.Up, 76, 500);

                Assert.Equal(new[] { "started", "moved", "moved", "ended" }, events);
                Assert.Equal(TrayItem.TrayItemState.Dragging, items[2].State);
                Assert.Equal(-180f, tray.ScrollContentParentMasked.X);
                // The clip starts at its place lifted by the offset, and then follows the finger.
                Assert.Equal(new PointF(60, 620), start);
                Assert.Equal(new PointF(60, 454), items[2].ItemClip.Position);

                // Without a drag layer the clip is dragged inside the item's own view.
                var loose = new TrayItem(host.Load("red", 0, 0), null);
                host.Node.View.AddChild(loose.View);
                loose.SetDefaultPosition(new PointF(800, 300));
                loose.ChangeState(TrayItem.TrayItemState.InTray);
                host.Touch(MotionEventActions.Down, 810, 310);
                host.Touch(MotionEventActions.Move, 810, 250);
                Assert.Equal(new PointF(0, -60), loose.ItemClip.Position);
            }
        }
    }
}
