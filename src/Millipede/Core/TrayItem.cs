/*
 * Drives one item in a tray through a small state machine of resting, dragging, returning and
 * respawn animation. An upward finger movement longer than MinimumDragDistance lifts the clip into
 * DragParent at the same screen position, and further moves follow the finger. On release,
 * DragEnded is raised if anyone listens; otherwise the clip tweens back to the item's View and
 * settles InTray. Every state change cancels the running tweens first, so an interrupted animation
 * never keeps playing into the next state.
 */
using RALTAVIO;
using OpenTK;
using System.Drawing;
namespace Millipede.Core
{
	public class TrayItem : AppNode
	{
		public const float DefaultMinimumDragDistance = 26f;

		public enum TrayItemState
		{
			None,
			ExternallyControlled,
			InTray,
			Dragging,
			ReturnToTray,
			RespawnInTray
		}

		public TrayItemState State { get; private set; }
		public PointF DefaultPosition { get; private set; }
		public TouchArea TouchArea { get; private set; }
		public delegate void TrayItemEvent( TrayItem item );
		public delegate void TrayItemEventWithEnabledState( TrayItem item, bool itemEnabled );
		public TrayItemEvent DragStarted;
		public TrayItemEvent DragMoved;
		public TrayItemEventWithEnabledState DragEnded;
		public TrayItemEvent ReturnToTrayBegan;
		public TrayItemEvent ReturnToTrayComplete;
		public TouchArea ParentTouchArea;
		public DisplayObject ItemClip{ get; private set; }
		public DisplayObject DragParent{ get; private set; }
		public PointF ItemStartPosition{ get; private set; }
		public float MinimumDragDistance { get; private set; }
		public float TouchRectPadding { get; private set; }

		public PointF DragOffset = PointF.Empty;

		public float ItemWidth{ get; set; }
		public float ItemHeight{ get; set; }

		public float[] ReturnToTrayTransition = EasingFuncs.SinEaseOut (30);
		public float[] RespawnScaleTransition = EasingFuncs.SinEaseOut (20);
		public float RespawnScaleFrom = 0.5f;

		bool enabled;
		public bool Enabled
		{
			get{
				return enabled;
			}
			set{
				enabled = value;
				// Disabling during a drag runs onTouchUp, so the drag ends (DragEnded or a return)
				// instead of leaving the clip stranded.
				TouchArea.Enabled = enabled;

				if (!enabled && State == TrayItemState.Dragging) {
					onTouchUp (TouchArea);
				}
			}
		}

		Tween repositionTween;
		Tween scaleTween;

		/// <summary>
		/// Width and height are measured once from the clip bounds times its scale, so they do not
		/// follow later scale changes.
		/// </summary>
		public TrayItem( DisplayObject itemClip , DisplayObject dragParent, float minimumDragDistance = DefaultMinimumDragDistance  , float touchRectPadding = 0f ) : base()
		{
			ItemClip = itemClip;
			var itemBounds = ItemClip.GetBounds (null);
			ItemWidth = itemBounds.Width * ItemClip.Scale;
			ItemHeight = itemBounds.Height * ItemClip.Scale;

			DragParent = dragParent;
			MinimumDragDistance = minimumDragDistance;
			TouchRectPadding = touchRectPadding;

			View.AddChild ( itemClip );
			itemClip.Position = PointF.Empty;

			TouchArea = AddTouchArea ( View , touchRectPadding);
			TouchArea.OnTouchDown += onTouchDown;
			TouchArea.OnTouchMove += onTouchMove;
			TouchArea.OnTouchUp += onTouchUp;
			TouchArea.OnTouchCancel += onTouchCancel;
		}

		public void SetDefaultPosition( PointF pos )
		{
			DefaultPosition = pos;
		}

		public void ChangeState( TrayItemState state )
		{
			if (State != state) {
				State = state;

				if (repositionTween != null) {
					TweenManager.CancelTween(repositionTween);
					repositionTween = null;
				}

				// Restores the scale captured at respawn, so an interrupted respawn does not leave
				// the clip shrunk.
				if (scaleTween != null) {
					TweenManager.CancelTween(scaleTween);
					scaleTween = null;
					ItemClip.Scale = previousScale;
				}

				switch (state) {
				case TrayItemState.InTray:
					reparentToTrayItem();
					View.Position = DefaultPosition;
					ItemClip.Position = PointF.Empty;
					break;

				case TrayItemState.Dragging:
					// Move the item clip into the Dragging layer
					if ( DragParent != null ) {
						// Converts through global coordinates so the clip keeps its place on
						// screen when moved into DragParent. DragOffset is then added, and the
						// result becomes the base for onTouchMove.
						var globalTrayItemPos = ItemClip.LocalToGlobal( 0, 0 );

						DragParent.AddChild( ItemClip );

						var localTrayItemPos = DragParent.GlobalToLocal( globalTrayItemPos );

						var startPos = MilliMath.Add (localTrayItemPos, DragOffset);

						ItemClip.Position = startPos;
						ItemStartPosition = startPos;
					}

					if( DragStarted != null ){
						DragStarted( this );
					}
					break;

				case TrayItemState.ReturnToTray:
					reparentToTrayItem();
					ReturnToTrayUpdate = 0f;

					if( ReturnToTrayBegan != null ){
						ReturnToTrayBegan( this );
					}

					// Each step lerps from the clip's current position toward DragOffset by the
					// tween value, ending exactly on DragOffset at 1. InTray then zeroes the
					// position.
					repositionTween = this.Tween (this, new { ReturnToTrayUpdate = 1f }, ReturnToTrayTransition, RepeatMode.None, 0, onCompletion: delegate {
						if( ReturnToTrayComplete != null )
						{
							ReturnToTrayComplete( this );
						}

						ChangeState ( TrayItemState.InTray );
					});
					break;

				case TrayItemState.RespawnInTray:
					reparentToTrayItem();
					View.Position = DefaultPosition;
					ItemClip.Position = PointF.Empty;
					
					previousScale = ItemClip.Scale;
					ItemClip.Scale = RespawnScaleFrom;

					scaleTween = this.Tween ( ItemClip, new { Scale = previousScale }, RespawnScaleTransition, RepeatMode.None, 0, onCompletion: delegate {
						ChangeState ( TrayItemState.InTray );
					});
					break;
				}
			}
		}

		void reparentToTrayItem()
		{
			// Re-parents only when the clip is elsewhere, keeping its screen position. moveToTop
			// re-adds View to its current parent and does nothing when there is none.
			if (ItemClip.Parent != View) {
				var globalTrayItemPos = ItemClip.LocalToGlobal( 0, 0 );

				View.AddChild ( ItemClip );

				var localItemPos = View.GlobalToLocal ( globalTrayItemPos );
				ItemClip.Position = localItemPos;
				moveToTop ();
			}
		}

		void moveToTop()
		{
			if( View.Parent != null )
			{
				View.Parent.AddChild( View );
			}
		}

		float returnToTrayUpdate;
		public float ReturnToTrayUpdate {
			get {
				return returnToTrayUpdate;
			}
			set {
				returnToTrayUpdate = value;
				ItemClip.Position = MilliMath.Lerp( ItemClip.Position, MilliMath.Add( PointF.Empty, DragOffset ), value );
			}
		}
		PointF dragStartPosition;
		float previousScale;

		void onTouchDown( TouchArea touchArea )
		{
			// Drag gestures only begin while the tray's own touch area is also touched.
			if (ParentTouchArea != null && !ParentTouchArea.IsTouched)
			{// We can't drag our tray item if our parent tray isn't being dragged
				touchArea.CancelTouch();
				return;
			}
		}

		void onTouchMove( TouchArea touchArea )
		{
			if (touchArea.DragDistance != null && touchArea.TouchPosition != null && touchArea.TouchStartPosition != null) {

				var dragDistance = touchArea.DragDistance.Value;

				if( State == TrayItemState.InTray ){

					// Y grows downward, so (0,-1) points up. Dot above 0.7 means within about 45
					// degrees of vertical. For example, a movement of (10,-30) has length 31.6,
					// above the default of 26, and dot 0.95, so a drag begins.
					var dot = MilliMath.Dot( new PointF(0,-1), MilliMath.Normalised(dragDistance));
					// If it's dragged upwards past a mindragDistance, begin the drag
					if( dot > 0.7f && MilliMath.Length(dragDistance) > MinimumDragDistance ){

						var globalTouchPos = View.LocalToGlobal( touchArea.TouchStartPosition.Value );

						// Recorded in the same space as the per-move positions, so later moves
						// subtract it to get the finger's travel.
						dragStartPosition = ( DragParent ?? View ).GlobalToLocal( globalTouchPos );

						ChangeState ( TrayItemState.Dragging );
					}

					//else it's the tray moving back and forth
				}

				// Also runs in the same call that starts the drag, so the clip follows the finger
				// from that first move.
				if( State == TrayItemState.Dragging ){

					var globalTouchPos = View.LocalToGlobal( touchArea.TouchPosition.Value );
					var localTouchPos = ( DragParent ?? View ).GlobalToLocal( globalTouchPos );

					// Clip position is its start, which holds DragOffset, plus the finger's movement
					// since the drag began, in drag-layer space.
					ItemClip.Position = MilliMath.Add( ItemStartPosition, new PointF( localTouchPos.X - dragStartPosition.X, localTouchPos.Y - dragStartPosition.Y ));

					if( DragMoved != null ){
						DragMoved( this );
					}
				}
			}
		}

		void onTouchUp( TouchArea touchArea )
		{
			// A listener on DragEnded takes over deciding the next state; the item only returns by
			// itself when nobody listens. Releasing without a drag plays the respawn pulse.
			if( State == TrayItemState.Dragging ){
				if( DragEnded != null ){
					DragEnded( this , Enabled );
				}else{
					ChangeState( TrayItemState.ReturnToTray );
				}
			}else{
				ChangeState( TrayItemState.RespawnInTray );
			}
		}

		void onTouchCancel( TouchArea touchArea )
		{
			onTouchUp (touchArea);
		}

		public override void Update ()
		{
			base.Update ();

		}

		public override void Dispose ()
		{
			base.Dispose ();
			
		}
	}
}
