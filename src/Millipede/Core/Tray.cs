/*
 * Lays out draggable items in a horizontally scrolling strip and moves the whole strip on and off
 * stage. Items are placed in one of two spacing modes, and after every add or remove the
 * scrollable width is recomputed from the item positions. Content sits in two parents that scroll
 * together: a masked one for items at rest, and an unmasked one for items flying back from a drag.
 * ChangeState runs the slide-in and slide-out tweens, and each transition chains into the next
 * state from its completion callback. Item drag events keep a dragging count, which decides
 * through isTrayItemEnabled which items may accept touches.
 */
using System;
using System.Linq;
using RALTAVIO;
using OpenTK;
using System.Drawing;
using System.Collections.Generic;

namespace Millipede.Core
{
	public class Tray : AppNode
	{
		public enum TrayState
		{
			None,
			OffStage,
			TransitionIn,
			TransitionInReveal,
			Active,
			TransitionOut
		}

		public enum ItemSpacingMethod
		{
			SetDistanceApart,
			ConsistentSpaceBetween // Generally looks better when you have items of varied sizes
		}

		public TrayState State { get; private set; }
		public PointF DefaultPosition { get; private set; }
		public PointF OffStagePosition { get; private set; }
		public SizeF ViewSize { get; private set; }
		public float ItemSidePadding { get; private set; }
		public float ItemSpacing { get; private set; }
		public float ItemY { get; private set; }
		public ItemSpacingMethod SpacingMethod { get; private set; }
		public List<TrayItem> TrayItems { get; private set; }
		public DisplayObject ScrollContentParentMasked { get; private set; }
		public DisplayObject ScrollContentParentUnmasked { get; private set; }
		public ScrollBehaviour ScrollBehaviour { get; private set; }

		public delegate void TrayStateChangedEvent( TrayState state );
		public TrayStateChangedEvent TrayStateChanged;

		/// <summary>
		/// Easing tables sampled once per frame, so 30 gives a half-second slide at 60 fps.
		/// </summary>
		public float[] TrayTransitionIn = EasingFuncs.SinEaseOut (30);
		public float[] TrayTransitionOut = EasingFuncs.SinEaseOut (30);
		public float[] TrayTransitionReveal = EasingFuncs.SinEaseInOut (80);

		bool enabled;
		public bool Enabled{
			get{
				return enabled;
			}
			set{
				enabled = value;
				refreshEnabled ();
			}
		}
			

		/// <summary>
		/// Pushes the tray-wide flag to the scroller, then asks isTrayItemEnabled for each item, so
		/// item flags never end up true while the tray is disabled.
		/// </summary>
		void refreshEnabled(){
			ScrollBehaviour.Enabled = enabled;
			foreach (var i in TrayItems) {
				i.Enabled = isTrayItemEnabled (i);
			}
		}


		/// <summary>
		/// With SupportsMultitouch set, every item follows the tray flag. Without it, once any item
		/// is dragging, only items already in the Dragging state stay enabled.
		/// </summary>
		bool isTrayItemEnabled( TrayItem i ){

			var enabled = false;


			if (SupportsMultitouch) {
				// All Enabled All the Time
				// This isn't quite the behaviour we were expecting for mobile
				// as because the items aren't really draggable by default, they just
				// scroll, but when we press and hold to drag, they jump into view and slightly enlarge
				// their size. So we do actually want to single touch draging our items
				// one at a time so they don't resize when you are just trying to scroll
				enabled = this.enabled;
			} else if ( ItemsDragging == 0 ) {
				// On mobile, you can't drag items in tandem, just one at a time
				enabled = this.enabled;
			} else if( i.State == TrayItem.TrayItemState.Dragging ){
				// If it is me being dragged, I stay enabled
				enabled = this.enabled;
			} else {
				// I'm not dragging but something else is, so disable me
				enabled = false;
			}

			return enabled;
		}

		// When any Tray Item begins dragging
		// You can't drag multiple items on phones, unlike on desktop
		// so set this so we only allow 1 item dragging at a time on mobile
		int _tray_items_dragging;
		public bool SupportsMultitouch = true;
		/// <summary>
		/// Setting the count re-runs refreshEnabled, so starting or ending a drag changes which
		/// items accept touches straight away.
		/// </summary>
		public int ItemsDragging{
			get{ 
				return _tray_items_dragging; 
			}
			private set{
				_tray_items_dragging = value;
				refreshEnabled ();
			}
		}

		/// <summary>
		/// The mask is an invisible block covering 0..viewSize, so items in the masked parent are
		/// clipped to the visible tray rectangle. The scroller starts with an extent one view wide
		/// and sends scroll and touch events to the virtual handlers below.
		/// </summary>
		public Tray( PointF defaultPosition , PointF offStagePosition , SizeF viewSize , float itemSidePadding , float itemSpacing , float itemY , ItemSpacingMethod itemSpacingMethod=ItemSpacingMethod.SetDistanceApart ) : base()
		{
			DefaultPosition = defaultPosition;
			OffStagePosition = offStagePosition;
			ViewSize = viewSize;
			ItemSidePadding = itemSidePadding;
			ItemSpacing = itemSpacing;
			ItemY = itemY;

			SpacingMethod = itemSpacingMethod;

			TrayItems = new List<TrayItem>();

			ScrollContentParentMasked = new DisplayObject();
			ScrollContentParentUnmasked = new DisplayObject();
			View.AddChild( ScrollContentParentMasked );
			View.AddChild( ScrollContentParentUnmasked );

			var mask = new Block1138DisplayObject( new Vector2(0, 0), new Vector2(viewSize.Width, viewSize.Height), System.Drawing.Color.Aqua );
			AddDisposable( mask );
			View.AddChild( mask );
			mask.Visible = false;
			ScrollContentParentMasked.MaskObject = mask;

			var bounds = new RectangleF ( 0, 0, viewSize.Width, viewSize.Height );
			ScrollBehaviour = new ScrollBehaviour( View , bounds );
			ScrollBehaviour.SetExtent ( new SizeF ( viewSize.Width, 0 ), viewSize );
			ScrollBehaviour.FlingLerp = 0.1f;
			ScrollBehaviour.FlingDistance = 120;
			ScrollBehaviour.StretchScalar = 0.15f;
			ScrollBehaviour.OnScroll += onScroll;
			ScrollBehaviour.OnTouchMove += onScrollTouchMove;
			ScrollBehaviour.OnTouchUp += onScrollTouchUp;
			Add ( ScrollBehaviour );
		}

		public void AddItem( TrayItem item )
		{
			// Null items and items already in the tray are ignored. The position is worked out
			// from TrayItems.Count before the item is appended, so Count is the new item's index.
			if(item != null && !TrayItems.Contains(item))
			{
				item.Enabled = isTrayItemEnabled (item);
				ScrollContentParentMasked.AddChild( item.View );

				if( SpacingMethod == ItemSpacingMethod.SetDistanceApart )
				{
					// For example, with padding 20 and spacing 100, the third item (Count 2) sits
					// at X 220. After it is appended the extent is 40 + 2*100 = 240.
					item.SetDefaultPosition( new PointF( ItemSidePadding + (TrayItems.Count * ItemSpacing), ItemY ));
					TrayItems.Add( item );
					Add( item );
					ScrollBehaviour.SetExtent( new SizeF ( ItemSidePadding*2 + ((TrayItems.Count-1) * ItemSpacing), 0 ), ViewSize );
				}
				else if( SpacingMethod == ItemSpacingMethod.ConsistentSpaceBetween )
				{
					var numItems = TrayItems.Count;
					if( numItems == 0 )
					{
						// Items are placed by their centre. With padding 10, a first item 60 wide
						// centres at 40. A second item 80 wide, with spacing 5, centres at 40 + 70
						// + 5 = 115, and the extent becomes 115 + 40 + 10 = 165.
						item.SetDefaultPosition( new PointF( ItemSidePadding + (item.ItemWidth*0.5f), ItemY ));
					}
					else
					{
						var lastItem = TrayItems[ TrayItems.Count-1 ];
						item.SetDefaultPosition( new PointF( lastItem.DefaultPosition.X + ((lastItem.ItemWidth + item.ItemWidth)*0.5f) + ItemSpacing, ItemY ));
					}

					TrayItems.Add( item );
					Add( item );
					ScrollBehaviour.SetExtent( new SizeF ( item.DefaultPosition.X + (item.ItemWidth*0.5f) + ItemSidePadding, 0 ), ViewSize );
				}

				item.ChangeState( TrayItem.TrayItemState.InTray );
				item.DragStarted += onItemDragStarted;
				item.DragEnded += onItemDragEnded;
				item.ReturnToTrayBegan += onItemReturnToTrayBegan;
				item.ReturnToTrayComplete += onItemReturnToTrayComplete;

				// Links the item to the scroller's touch area, so the item cancels any touch-down
				// that the tray itself is not also receiving.
				item.ParentTouchArea = ScrollBehaviour.TouchArea;
			}
		}

		public void RemoveItem( TrayItem item )
		{
			if(item != null)
			{
				// The item is disabled and its state reset before it is detached, so a drag in
				// progress ends while the Tray's handlers are still subscribed and ItemsDragging
				// is kept in step.
				item.Enabled = false;
				item.ChangeState( TrayItem.TrayItemState.None );

				item.DragStarted -= onItemDragStarted;
				item.DragEnded -= onItemDragEnded;
				item.ReturnToTrayBegan -= onItemReturnToTrayBegan;
				item.ReturnToTrayComplete -= onItemReturnToTrayComplete;

				var removedItemIndex = GetItemIndex( item );
				Remove( item, true );
				TrayItems.RemoveAt( removedItemIndex );
				item.View.RemoveFromParent();

				// Re-lays out the remaining items with the same formulas as AddItem and snaps each
				// view straight to its new default position, with no tween.
				for( int i=0; i<TrayItems.Count; i++ )
				{
					var trayItem = TrayItems[i];

					if( SpacingMethod == ItemSpacingMethod.SetDistanceApart )
					{
						trayItem.SetDefaultPosition( new PointF( ItemSidePadding + (i * ItemSpacing), ItemY ));
					}
					else if( SpacingMethod == ItemSpacingMethod.ConsistentSpaceBetween )
					{
						if( i == 0 )
						{
							trayItem.SetDefaultPosition( new PointF( ItemSidePadding + (trayItem.ItemWidth*0.5f), ItemY ));
						}
						else{
							var lastItem = TrayItems[ i-1 ];
							trayItem.SetDefaultPosition( new PointF( lastItem.DefaultPosition.X + ((lastItem.ItemWidth + trayItem.ItemWidth)*0.5f) + ItemSpacing, ItemY ));
						}
					}

					trayItem.View.Position = trayItem.DefaultPosition;
				}

				if( SpacingMethod == ItemSpacingMethod.SetDistanceApart )
				{
					// With zero items this gives a width of twice the padding minus one spacing.
					ScrollBehaviour.SetExtent( new SizeF ( ItemSidePadding*2 + ((TrayItems.Count-1) * ItemSpacing), 0 ), ViewSize );
				}
				else if( SpacingMethod == ItemSpacingMethod.ConsistentSpaceBetween )
				{
					if( TrayItems.Count > 0 )
					{
						var lastItem = TrayItems[ TrayItems.Count-1 ];
						ScrollBehaviour.SetExtent( new SizeF ( lastItem.DefaultPosition.X + (lastItem.ItemWidth*0.5f) + ItemSidePadding, 0 ), ViewSize );
					}
					else{
						ScrollBehaviour.SetExtent( new SizeF ( ItemSidePadding*2, 0 ), ViewSize );
					}
				}
			}
		}

		public void RemoveAllItems()
		{
			// Copies the list first, because RemoveItem removes entries from TrayItems while the
			// loop is running.
			foreach( var trayItem in TrayItems.ToArray() )
			{
				RemoveItem( trayItem );
			}
		}

		float scrollX;
		public float ScrollX {
			get {
				return scrollX;
			}
			// Writes only the X of the scroller, keeping its Y. This property is the target the
			// reveal tween animates.
			set {
				scrollX = value;
				ScrollBehaviour.Scroll = new PointF ( scrollX, ScrollBehaviour.Scroll.Y );
			}
		}

		public void ChangeState( TrayState state )
		{
			// Repeat calls with the current state do nothing. Any other change cancels tweens and
			// disables the tray first; only Active turns it back on.
			if (State != state) {
				TweenManager.CancelAll ();
				Enabled = false;

				State = state;

				switch (state) {
				case TrayState.OffStage:
					View.Position = OffStagePosition;
					break;

				case TrayState.TransitionIn:
					this.Tween ( View, new { X = DefaultPosition.X, Y = DefaultPosition.Y }, TrayTransitionIn, RepeatMode.None, onCompletion: delegate {
						ChangeState ( TrayState.Active );
					});
					break;

				case TrayState.TransitionInReveal:
					// When the content is wider than the view, the strip is first jumped to its
					// far end. It slides in, then scrolls back to 0 over the longer reveal table,
					// and finally highlights the items.
					if( Math.Abs( ScrollBehaviour.MaxScroll.X ) > 0 ){

						ScrollBehaviour.Scroll = ScrollBehaviour.MaxScroll;
						// Keeps the backing field in step with the value just written to the
						// scroller, so ScrollX reports where the content really is.
						scrollX = ScrollBehaviour.MaxScroll.X;

						this.Tween (View, new { X = DefaultPosition.X, Y = DefaultPosition.Y }, TrayTransitionIn, RepeatMode.None, onCompletion: delegate {
							this.Tween ( this, new { ScrollX = 0f }, TrayTransitionReveal, RepeatMode.None, onCompletion: delegate {
								ChangeState ( TrayState.Active );
								HighlightTrayItems();
							});
						});

					}
					else{
						// We're already revealed
						this.Tween (View, new { X = DefaultPosition.X, Y = DefaultPosition.Y }, TrayTransitionIn, RepeatMode.None, onCompletion: delegate {
							ChangeState ( TrayState.Active );
							HighlightTrayItems();
						});
					}

					break;

				case TrayState.Active:
					View.Position = DefaultPosition;
					Enabled = true;
					break;

				case TrayState.TransitionOut:
					this.Tween ( View, new { X = OffStagePosition.X, Y = OffStagePosition.Y }, TrayTransitionOut, RepeatMode.None, onCompletion: delegate {
						ChangeState( TrayState.OffStage );
					});
					break;

				}

				// Fires after the switch, so for chained transitions listeners hear the transition
				// state now and the follow-up state later, from the tween callback.
				if( TrayStateChanged != null ){
					TrayStateChanged( state );
				}
					
			}
		}

		public void HighlightTrayItems()
		{
			// Staggers the respawn animation three frames apart: item 0 at frame 0, item 1 at
			// frame 3, and so on. Items no longer InTray when their callback runs are skipped.
			var delay = 0;
			foreach (var t in TrayItems) {
				Dispatch.InFrames ( delay*3, delegate{
					if( t.State == TrayItem.TrayItemState.InTray ){
						t.ChangeState( TrayItem.TrayItemState.RespawnInTray );
					}

				});

				delay++;
			}
		}

		public override void Update ()
		{
			base.Update ();

		}

		void onItemDragStarted ( TrayItem item )
		{
			// Cancels the scroller's touch so the strip stops following the finger while an item
			// is being dragged out.
			ScrollBehaviour.TouchArea.CancelTouch ();
			ScrollBehaviour.HandleTouchAreaCancel (ScrollBehaviour.TouchArea);

			ItemsDragging++;
		}

		void onItemDragEnded ( TrayItem item , bool itemEnabled)
		{
			ItemsDragging--;
			// Clamps at zero, so an extra DragEnded cannot leave the count negative.
			ItemsDragging = Math.Max (ItemsDragging, 0);
		}

		void onItemReturnToTrayBegan ( TrayItem item )
		{
			// While returning, the item is moved to the unmasked parent so it stays visible
			// outside the tray rectangle. Both parents share the scroll X, so the move does not
			// shift it sideways.
			ScrollContentParentUnmasked.AddChild( item.View );
		}

		void onItemReturnToTrayComplete ( TrayItem item )
		{
			ScrollContentParentMasked.AddChild( item.View );
		}


		protected virtual void onScroll( ScrollBehaviour behaviour )
		{
			// Both parents get the same X, which keeps items in either layer lined up with the
			// scroll.
			ScrollContentParentMasked.X = behaviour.Scroll.X;
			ScrollContentParentUnmasked.X = behaviour.Scroll.X;
		}

		protected virtual void onScrollTouchDown ( TouchArea touchArea )
		{
		}

		protected virtual void onScrollTouchMove ( TouchArea touchArea )
		{
		}

		protected virtual void onScrollTouchUp ( TouchArea touchArea )
		{
		}

		/// <summary>
		/// pos is in the tray View's coordinates. Each InTray item's bounds are grown by buffer,
		/// and the first match in list order is returned, or null if none match.
		/// </summary>
		public TrayItem GetItemInTrayAtLocation ( PointF pos, float buffer )
		{
			foreach (var item in TrayItems) {
				if( item.State == global::Millipede.Core.TrayItem.TrayItemState.InTray ){
					if( MilliMath.ExpandFromCenter ( item.View.GetBounds( View ), buffer).Contains( pos ) )
					{
						return item;
					}
				}
			}
			return null;
		}

		public int GetItemIndex ( TrayItem item )
		{
			int i = 0;
			foreach (var t in TrayItems) {

				if (t == item) {
					return i;
				}
				i++;
			}
			return -1;
		}

		public static List<DisplayObject> FindAndXSortChildren ( DisplayObject parent , string childItemSearchPrefix )
		{
			// Get all the Items
			var sortedItems = new List<DisplayObject>();
			// Matches the text anywhere in the child's name, ignoring case.
			childItemSearchPrefix = childItemSearchPrefix.ToLower();
			foreach( var child in parent.Children )
			{
				if( child.Name.ToLower().Contains( childItemSearchPrefix ) )
				{
					sortedItems.Add( child );
				}
			}

			return XSortDisplayObjectList( sortedItems );
		}

		public static List<DisplayObject> XSortDisplayObjectList ( List<DisplayObject> children )
		{
			// Sort them by their x position
			var xSortedChildren = new List<DisplayObject>();
			// Repeatedly removes the leftmost remaining entry, so the list passed in ends up
			// empty. With equal X values, the earlier entry is taken first.
			while(children.Count > 0){

				DisplayObject leftMostChild = null;
				float leftmostPos = float.PositiveInfinity;
				foreach( var item in children ){
					if( item.Position.X < leftmostPos ){
						leftmostPos = item.Position.X;
						leftMostChild = item;
					}
				}

				children.Remove( leftMostChild );
				xSortedChildren.Add( leftMostChild );
			}


			return xSortedChildren;
		}

		public override void Dispose ()
		{
			// Drops state listeners before base disposal, so nothing is notified afterwards.
			TrayStateChanged = null;
			base.Dispose ();
		}
	}
}
