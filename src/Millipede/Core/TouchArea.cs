/*
 * Tracks one touch at a time against a hit region. It listens to touch down, move, up and cancel
 * events, converts each global point into local coordinates, and tests it with a supplied
 * predicate. It records position, drag, per-move distance and smoothed velocity. Subscribers get
 * OnTouchDown, OnTouchMove, OnTouchUp and OnTouchCancel while this state is live, and everything
 * is cleared after an up or cancel. Other areas can be registered with higher precedence so that
 * touches landing on them are not taken.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;

namespace Millipede.Core
{
	public class TouchArea : IDisposable
	{
		public delegate PointF PointConversationFunction( PointF point );
		public delegate bool AreaTestFunction( PointF point );
		public PointConversationFunction pointConversion;
		public AreaTestFunction areaTest;
		public List<TouchArea> HigherPrecedenceAreas;
		/// <summary>
		/// When set, every touch id pressed anywhere is counted, even outside the area, and a down
		/// is ignored while more than one is held.
		/// </summary>
		public             bool ActAsSingleTouch;
		HashSet<long> TouchesInPlay;
		protected EventHandler eventHandler = null;
		
		public TouchArea( PointConversationFunction pointConversion, AreaTestFunction areaTest, EventDispatch eventDispatch = null )
		{
			this.pointConversion = pointConversion;
			this.areaTest = areaTest;

			this.eventHandler = new EventHandler( eventDispatch );
			
			Enabled = true;
		}
		
		/// <summary>
		/// The bounds are recomputed on every test, so the area follows size changes; padding grows
		/// them from the centre.
		/// </summary>
		public static TouchArea Bounds( RALTAVIO.DisplayObject obj, EventDispatch eventDispatch = null, float padding = 0f )
		{
			if( obj == null ) {
				throw new Exception( "bounds of null object");
			}
			return new TouchArea(
				( point ) => obj.GlobalToLocal( point ),
				( point ) => { return MilliMath.ExpandFromCenter( obj.GetBounds( obj ), padding ).Contains( point ); },
				eventDispatch
			);
		}
		
		/// <summary>
		/// RectangleF is a struct, so the lambda holds a copy, and later changes to the caller's
		/// rectangle do not move the area.
		/// </summary>
		public static TouchArea Rect( RALTAVIO.DisplayObject parent, RectangleF rect, EventDispatch eventDispatch = null )
		{
			return new TouchArea(
				( point ) => parent.GlobalToLocal( point ),
				( point ) => { return rect.Contains( point ); },
				eventDispatch
			);
		}
		
		public static TouchArea Polygon( RALTAVIO.DisplayObject parent, Polygon polygon, EventDispatch eventDispatch = null )
		{
			return new TouchArea(
				( point ) => parent.GlobalToLocal( point ),
				( point ) => { return polygon.Contains( point.X, point.Y ); },
				eventDispatch
			);
		}
		
		// let user store data with the touch area
		public object Userinfo { get; set; }
		
	#region Touch Info
		
		// touch state
		public bool IsTouched { get; private set; }
		public bool IsTouchOver { get; private set; }
		
		// positions
		public PointF? TouchPosition { get; private set; }
		public double  TouchTime { get; private set; }
		
		// positions and times at touch down (ie the start)
		public PointF? TouchStartPosition { get; private set; }
		public double  TouchStartTime { get; private set; }
		
		// relative to start position
		public PointF? DragDistance { get; private set; }
		
		// velocity and movment
		public PointF? MoveVelocity { get; private set; }
		public PointF? LastTouchPosition { get; private set; }
		public PointF? MoveDistance { get; private set; }
		
	#endregion
		
	#region Touch Events
	
		public delegate void TouchAreaEvent( TouchArea touchArea );
		public event TouchAreaEvent OnTouchDown;
		public event TouchAreaEvent OnTouchMove;
		public event TouchAreaEvent OnTouchUp;
		public event TouchAreaEvent OnTouchCancel;
		
	#endregion
		
	#region Update
	
/// <summary>
/// Clears all touch state without raising any event; up, cancel and Button.CancelTouch all end
/// here.
/// </summary>
public void CancelTouch()
		{
			IsTouched = false;
			IsTouchOver = false;
			TouchPosition = null;
			TouchStartPosition = null;
			LastTouchPosition = null;
			DragDistance = null;
			MoveVelocity = null;
			MoveDistance = null;
			currentTouchID = 0;
		}
		
		public void Dispose()
		{
			if( eventHandler != null ) {
				eventHandler.Dispose();
				eventHandler = null;
			}
			pointConversion = null;
			areaTest = null;
			OnTouchDown = null;
			OnTouchMove = null;
			OnTouchUp = null;
			OnTouchCancel = null;

			if( HigherPrecedenceAreas != null ) {
				HigherPrecedenceAreas.Clear();
				HigherPrecedenceAreas = null;
			}
		}
        
		bool enabled;
		public bool Enabled
		{
			get { return enabled; }
			// Enabling subscribes the four handlers and forgets old touch ids. Disabling first
			// cancels any live touch, raising OnTouchCancel if touched, then unsubscribes. The
			// constructor enables, so a new area listens at once.
			set {
				if( enabled != value ) {
					enabled = value;
					if( enabled ) {
						eventHandler.Listen<TouchData>( EventDispatchCore.EventNameTouchDown,   HandleTouchDown );
						eventHandler.Listen<TouchData>( EventDispatchCore.EventNameTouchMove,   HandleTouchMove );
						eventHandler.Listen<TouchData>( EventDispatchCore.EventNameTouchUp,     HandleTouchUp );
						eventHandler.Listen<TouchData>( EventDispatchCore.EventNameTouchCancel, HandleTouchCancel );

						if( TouchesInPlay != null ) {
							TouchesInPlay.Clear();
						}
					}
					else {
						HandleTouchCancel( default(TouchData) );
						eventHandler.Unlisten();
					}
				}
			}
		}
		
		/// <summary>
		/// Zero means no touch is being tracked; a nonzero id blocks further downs until an up or
		/// cancel.
		/// </summary>
		long currentTouchID;
		void HandleTouchDown( TouchData touchData )
		{
			if( ActAsSingleTouch ) {
				if( TouchesInPlay == null ) {
					TouchesInPlay = new HashSet<long>();
				}
				if( !TouchesInPlay.Contains( touchData.id ) ) {
					TouchesInPlay.Add( touchData.id );
				}
				if( TouchesInPlay.Count() > 1 ) {
					return;
				}
			}

			// eventHandler is null after Dispose, so a disposed area ignores touches.
			if( currentTouchID > 0 || eventHandler == null ) {
				return;
			}
			if( pointConversion == null ) {
				return;
			}
			
			TouchPosition = pointConversion( touchData.point );
			
			if( !TouchPosition.HasValue ) {
				CancelTouch();
				return;
			}
			// IsTouchOver and TouchPosition are set even when the touch is then refused.
			IsTouchOver = areaTest( TouchPosition.Value );
			TouchTime = touchData.time;
			
			var touchPriority = false;
			if( HigherPrecedenceAreas != null ) {
				touchPriority = HigherPrecedenceAreas.Any(
					( area ) => {
						// A disposed area has no conversion left and blocks nothing.
						return area.Enabled && area.pointConversion != null && area.areaTest( area.pointConversion( touchData.point ) );
					}
				);
			}

			// The touch is taken only if it lands inside and no enabled higher-precedence area
			// also contains it.
			if( IsTouchOver && !touchPriority ) {
			
				currentTouchID  = touchData.id;
				IsTouched       = true;
				
				TouchStartPosition = TouchPosition;
				TouchStartTime     = TouchTime;
				
				DragDistance = null;
				MoveDistance = null;
				MoveVelocity = new PointF( 0f, 0f );
				
				LastTouchPosition = TouchPosition;
				
				if( OnTouchDown != null ) {
					OnTouchDown( this );
				}
			}
		}
		
		void HandleTouchMove( TouchData touchData )
		{
			if( eventHandler == null ) {
				return;
			}
			if( touchData.id != currentTouchID ) {
				return;
			}
			if( pointConversion == null ) {
				return;
			}

			TouchPosition = pointConversion( touchData.point );
			
			if( !TouchPosition.HasValue ) {
				CancelTouch();
				return;
			}
			UpdateTouchMovement( touchData, false );

			if( IsTouched ) {
				if( OnTouchMove != null ) {
					OnTouchMove( this );
				}
				// LastTouchPosition advances after the handlers run, so they still see the
				// previous point.
				LastTouchPosition = TouchPosition;
			}
		}
		
		void HandleTouchUp( TouchData touchData )
		{
			// Touch ids are released before any other check, so the single-touch count stays
			// correct even for touches this area never took.
			if( TouchesInPlay != null && TouchesInPlay.Contains( touchData.id ) ) {
				TouchesInPlay.Remove( touchData.id );
			}

			if( eventHandler == null ) {
				return;
			}
			if( touchData.id != currentTouchID ) {
				return;
			}

			if( pointConversion == null ) {
				CancelTouch();
				return;
			}

			TouchPosition = pointConversion( touchData.point );
			
			if( !TouchPosition.HasValue ) {
				CancelTouch();
				return;
			}
			UpdateTouchMovement( touchData, true );
			
			if( IsTouched ) {
				if( OnTouchUp != null ) {
					OnTouchUp( this );
				}
			}
			// OnTouchUp runs before this reset, so handlers can still read IsTouched,
			// TouchPosition and DragDistance.
			CancelTouch();
		}
		
		void HandleTouchCancel( TouchData touchData )
		{
			if( TouchesInPlay != null && TouchesInPlay.Contains( touchData.id ) ) {
				TouchesInPlay.Remove( touchData.id );
			}

			if( IsTouched ) {
				if( OnTouchCancel != null ) {
					OnTouchCancel( this );
				}
			}
			CancelTouch();
		}
		
		void UpdateTouchMovement( TouchData touchData, bool final )
		{
			const double sampleTime = 0.016; // base on 60fps, which is unfortunately not guaranteed
			
			var point = TouchPosition.Value;
			
			var delta = touchData.time - TouchTime;
			
			// Re-testing the hit region lets IsTouchOver turn false when the finger slides out
			// while the touch stays owned.
			IsTouchOver = areaTest( TouchPosition.Value );
			TouchTime = touchData.time;
			
			if( IsTouched ) {

				DragDistance = new PointF( point.X - TouchStartPosition.Value.X, point.Y - TouchStartPosition.Value.Y );
				
				if( LastTouchPosition.HasValue && !final ) {
					MoveDistance = new PointF( point.X - LastTouchPosition.Value.X, point.Y - LastTouchPosition.Value.Y );
					
					// smooth movement
					if( delta < sampleTime ) {
						delta = sampleTime;
					}
					// Velocity divides by the fixed 0.016 s, then keeps 10% of the new value and
					// 90% of the old. A 1.6 unit move gives 100 units/s raw, smoothed from 0 to
					// 10.
					var velocity = new PointF( MoveDistance.Value.X / (float)( sampleTime ), MoveDistance.Value.Y / (float)( sampleTime ) );
					var smooth = 0.1f;
					velocity.X = velocity.X * smooth + MoveVelocity.GetValueOrDefault().X * (1f - smooth);
					velocity.Y = velocity.Y * smooth + MoveVelocity.GetValueOrDefault().Y * (1f - smooth);
					MoveVelocity = velocity;
				}

				// A gap of 0.034 s or more between events zeroes velocity, including on release.
				if( delta >= 0.034 ) {
					MoveVelocity = new PointF( 0f, 0f );
				}
			}
		}
		
	#endregion
		
	#region TouchArea Precedence

		public void GivePrecedenceToTouchArea( TouchArea area )
		{
			if( HigherPrecedenceAreas == null ) {
				HigherPrecedenceAreas = new List<TouchArea>();
			}
			// Duplicates are allowed, and List.Remove below drops only one occurrence per call.
			HigherPrecedenceAreas.Add( area );
		}
		
		public void RemovePrecedence( TouchArea area )
		{
			if( HigherPrecedenceAreas != null ) {
				HigherPrecedenceAreas.Remove( area );
			}
		}
		
		public void ClearPrecedence()
		{
			if( HigherPrecedenceAreas != null ) {
				HigherPrecedenceAreas.Clear();
			}
		}

	#endregion
	
	}
}
