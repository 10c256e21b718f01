#if IOS 
using Touches = System.Collections.Generic.ICollection<MonoTouch.UIKit.UITouch>;
using Touch = MonoTouch.UIKit.UITouch;
using MonoTouch.Foundation;
using MonoTouch.UIKit;
using OpenTK;
#elif ANDROID
using Touches = System.Collections.Generic.ICollection<Android.Views.MotionEvent>;
using Touch = Android.Views.MotionEvent;
using OpenTK;
#elif WINDOWS
using Touches = System.Collections.Generic.ICollection<Microsoft.Xna.Framework.Input.Touch.TouchLocation>;
using Touch = Microsoft.Xna.Framework.Input.Touch.TouchLocation;
using Vector2 = Microsoft.Xna.Framework.Vector2;
#endif

namespace Millipede.Core
{
	public struct TouchData
	{
		public long id;
		public float x;
		public float y;
		public System.Drawing.PointF point;
		public string phase;
		public double time;
	}
}
