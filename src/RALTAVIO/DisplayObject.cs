using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System;
using System.Linq;
using OpenTK;

namespace RALTAVIO
{
	/* Base class for all visible displayables in our scene.
	 *
	 * It implements basic positioning, scaling and rotation; keeps
	 * track of other active displayable display objects.
	 */

	public class DisplayObject : IEnumerable
	{
		/// <summary>
		/// The scale x.
		/// </summary>
		protected float scaleX;
		/// <summary>
		/// The scale y.
		/// </summary>
		protected float scaleY;
		/// <summary>
		/// The scale z.
		/// </summary>
		protected float scaleZ;
		/// <summary>
		/// The rotation.
		/// </summary>
		protected float rotation;
		/// <summary>
		/// The rotation w.r.t X.
		/// </summary>
		protected float rotateX;
		/// <summary>
		/// The rotation w.r.t Y.
		/// </summary>
		protected float rotateY;
		/// <summary>
		/// The local alpha.
		/// </summary>
		protected float localAlpha;
		/// <summary>
		/// The local transform.
		/// </summary>
		protected OpenTK.Matrix4 localTransform;
		/// <summary>
		/// The gpu data is out of date.
		/// </summary>
		protected bool gpuDataIsOutOfDate;

		/// <summary>
		/// Initializes a new instance of the <see cref="DisplayObject"/> class.
		/// </summary>
		public DisplayObject ()
		{
			// Scale 1, alpha 1 and an identity transform make a new object render exactly where
			// its parent puts it; gpuDataIsOutOfDate starts true so the first Render pushes fresh
			// data to children.
			localAlpha = scaleX = scaleY = scaleZ = 1;
			Visible = true;
			LocalTransform = OpenTK.Matrix4.Identity;
			Children = new List<DisplayObject> ();
			Name = string.Empty;
			Template = string.Empty;
			gpuDataIsOutOfDate = true;
		}

		/// <summary>
		/// Adds a child, which will be run before the displayable itself when drawn, 
		/// thus appearing beneath the displayable.
		/// </summary>
		/// <param name="obj">Object.</param>
		public void AddChild (DisplayObject obj)
		{
			// Detaching from the old parent first keeps an object in at most one Children list;
			// re-adding to the same parent moves it to the end.
			if (obj.Parent != null) {
				obj.Parent.RemoveChild (obj);
			} 
			obj.Parent = this;
			obj.gpuDataIsOutOfDate = true;
			Children.Add (obj);
		}

		/// <summary>
		/// Add the specified child to ourselves.
		/// </summary>
		/// <param name="obj">Object.</param>
		public void Add(DisplayObject obj) {
			// Same as AddChild: detach first so the object never sits in two child lists.
			if (obj.Parent != null) {
				obj.Parent.RemoveChild (obj);
			} 
			obj.Parent = this;
			obj.gpuDataIsOutOfDate = true;
			Children.Add (obj);
		}

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		/// <returns>The enumerator.</returns>
		public IEnumerator GetEnumerator ()
		{
			return Children.GetEnumerator ();
		}

		/// <summary>
		/// Swaps the front-to-back ordering.
		/// </summary>
		/// <param name="obj1">Object1.</param>
		/// <param name="obj2">Object2.</param>
		public void SwapChildOrder (DisplayObject obj1, DisplayObject obj2)
		{
			// Both objects must already be children; IndexOf returns -1 for a stranger and the
			// indexer then throws ArgumentOutOfRangeException.
			int ind1 = Children.IndexOf (obj1);
			int ind2 = Children.IndexOf (obj2);
			Children [ind1] = obj2;
			Children [ind2] = obj1;
		}

		/// <summary>
		/// Inserts the child at the specified index.
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <param name="index">Index.</param>
		public void InsertChildAt (DisplayObject obj, int index)
		{
			// Detach happens before Insert, so when obj is already our child its removal shifts
			// later indexes down by one before the insert.
			if (obj.Parent != null) {
				obj.Parent.RemoveChild (obj);
			}
			obj.Parent = this;
			obj.gpuDataIsOutOfDate = true;
			Children.Insert (index, obj);
		}

		/// <summary>
		/// Inserts the child object below the specified child.
		/// </summary>
		/// <param name="insertClip">Insert clip.</param>
		/// <param name="belowChildClip">Below child clip.</param>
		public void InsertBelow (DisplayObject insertClip, DisplayObject belowChildClip)
		{
			// If belowChildClip is not a child, IndexOf gives -1 and Insert throws.
			InsertChildAt (insertClip, Children.IndexOf (belowChildClip));
		}

		/// <summary>
		/// Inserts the child above the specified child.
		/// </summary>
		/// <param name="insertClip">Insert clip.</param>
		/// <param name="aboveChildClip">Above child clip.</param>
		public void InsertAbove (DisplayObject insertClip, DisplayObject aboveChildClip)
		{
			// If aboveChildClip is not a child, IndexOf gives -1, so the child is inserted at
			// index 0 rather than failing.
			InsertChildAt (insertClip, 1 + Children.IndexOf (aboveChildClip));
		}

		/// <summary>
		/// Sorts our child ordering with the given comparison.
		/// </summary>
		/// <param name="comparison">Comparison.</param>
		public void SortChildren (Comparison<DisplayObject> comparison)
		{
			Children.Sort (comparison);
		}

		/// <summary>
		/// Removes a child.
		/// </summary>
		/// <param name="obj">Object.</param>
		public void RemoveChild (DisplayObject obj)
		{
			// Only detaches when we really are the parent, so a call with someone else's child
			// leaves both lists untouched.
			if (obj.Parent == this) {
				Children.Remove (obj);
				obj.Parent = null;
			}
		}

		/// <summary>
		/// Removes ourselves from our parent.
		/// </summary>
		public void RemoveFromParent ()
		{
			if (Parent != null) {
				Parent.Children.Remove (this);
				Parent = null;
			}
		}

		/// <summary>
		/// Removes all children.
		/// </summary>
		public void RemoveAllChildren ()
		{
			// Parent links are cleared before the list is emptied so no former child still points
			// back here.
			foreach (DisplayObject child in Children) {
				child.Parent = null;
			}
			Children.Clear ();
		}

		/// <summary>
		/// Moves the child to the end of the child list,
		/// rendering it on top of everything else.
		/// </summary>
		/// <param name="child">Child.</param>
		public void BringToFront (DisplayObject child = null)
		{
			// With no argument the call moves this object within its parent; it throws
			// NullReferenceException on a root.
			if (child == null) {
				Parent.BringToFront (this);
				return;
			}
			// Later entries render later and so on top; Remove then Add moves an existing child to
			// the last slot.
			Children.Remove (child);
			Children.Add (child);
		}

		/// <summary>
		/// Sends to back; inserts this child at origin,
		/// rendering it beneath all other children.
		/// </summary>
		/// <param name="child">Child.</param>
		public void SendToBack (DisplayObject child = null)
		{
			// With no argument this object is moved within its parent; a root has none and throws.
			if (child == null) {
				Parent.SendToBack (this);
				return;
			}
			Children.Remove (child);
			Children.Insert (0, child);
		}

		/// <summary>
		/// Updates the animation.
		/// </summary>
		public virtual void UpdateAnimation ()
		{
			foreach (DisplayObject child in Children) {
				child.UpdateAnimation ();
			}
		}
			
		/// <summary>
		/// Render the specified target and shaderPrograms.
		/// </summary>
		/// <param name="target">Target.</param>
		/// <param name="parentGPUDataWasUpdated">Indicator whether the parent's GPU</param>
		/// data has been updated, in which case all parents descendants  must refresh their positions.
		public virtual void Render(BufferedRenderTarget target, bool parentGPUDataWasUpdated=false)
		{
			// The mask is drawn into stencil value 1 with its own Visible and Alpha forced on, so
			// a hidden or faded mask still clips; both are restored straight after drawing.
			if (MaskObject != null) {
				bool maskVisible = MaskObject.Visible;
				float maskAlpha = MaskObject.Alpha;
				MaskObject.Visible = true;
				MaskObject.Alpha = 1;
				target.EnableStencilWrite (1);
				MaskObject.Render (target, true);
				// From here until DisableStencil only pixels the mask wrote are drawn.
				target.EnableStencilTest (1);
				MaskObject.Visible = maskVisible;
				MaskObject.Alpha = maskAlpha;
				// Objects with alpha at or below 0.01 are skipped along with their whole subtree,
				// but the mask pass still runs.
				if (Visible && localAlpha > 0.01f) {
					foreach (DisplayObject child in Children) {
						// A child must refresh when this node or any ancestor changed, so the flag
						// is ORed down the tree.
						child.Render (target, gpuDataIsOutOfDate || parentGPUDataWasUpdated);
					}
				}
				target.DisableStencil ();
			} else {
				if (Visible && localAlpha > 0.01f) {
					foreach (DisplayObject child in Children) {
						child.Render (target, gpuDataIsOutOfDate || parentGPUDataWasUpdated);
					}
				}
			}
			// Cleared after all children have been told, even when nothing was drawn because the
			// object was hidden.
			gpuDataIsOutOfDate = false;
		}

		/// <summary>
		/// Stops all display object animations.
		/// </summary>
		public virtual void StopAll ()
		{
			if (this is AnimatedDisplayObject) {
				((AnimatedDisplayObject)this).Stop ();
			}
			if (Children != null) {
				// Iterates a copy so a Stop callback that changes the child list cannot break the
				// loop.
				foreach (var child in Children.ToArray()) {
					if (child != null) {
						child.StopAll ();
					}
				}
			}
		}

		#region Convenience properties

		/// <summary>
		/// Gets or sets the x component of our transformation relative to our parent.
		/// </summary>
		/// <value>The x.</value>
		public float X {
			get {
				return localTransform.M41;
			}
			set {
				// M41, M42 and M43 hold the translation in OpenTK's row-vector layout; writing
				// them directly keeps scale and rotation intact.
				localTransform.M41 = value;
				gpuDataIsOutOfDate = true;
			}
		}

		/// <summary>
		/// Gets or sets the y component of our transformation relative to our parent.
		/// </summary>
		/// <value>The y.</value>
		public float Y {
			get {
				return localTransform.M42;
			}
			set {
				localTransform.M42 = value;
				gpuDataIsOutOfDate = true;
			}
		}

		/// <summary>
		/// Gets or sets the z component of our transformation relative to our parent.
		/// </summary>
		/// <value>The z.</value>
		public float Z {
			get {
				return localTransform.M43;
			}
			set {
				localTransform.M43 = value;
				gpuDataIsOutOfDate = true;
			}
		}

		/// <summary>
		/// Gets or sets the position of our transformation relative to our parent.
		/// </summary>
		/// <value>The position.</value>
		public PointF Position {
			get {
				return new PointF (localTransform.M41, localTransform.M42);
			}
			set {
				localTransform.M41 = value.X;
				localTransform.M42 = value.Y;
				gpuDataIsOutOfDate = true;
			}
		}

		/// <summary>
		/// Gets or sets the scale.
		/// </summary>
		/// <value>The scale.</value>
		public float Scale {
			get {
				// Mean of the absolute X and Y scales: ScaleX 2, ScaleY -4 gives 1 + 2 = 3, so a
				// flipped object reads back a positive scale.
				return Math.Abs(scaleX * 0.5f) + Math.Abs(scaleY * 0.5f);
			}
			set {
				scaleX = scaleY = value;
				RecalculateTransform ();
			}
		}

		/// <summary>
		/// Gets or sets the scale x.
		/// </summary>
		/// <value>The scale x.</value>
		public float ScaleX {
			get {
				return scaleX;
			}
			set {
				scaleX = value;
				RecalculateTransform ();
			}
		}

		/// <summary>
		/// Gets or sets the scale y.
		/// </summary>
		/// <value>The scale y.</value>
		public float ScaleY {
			get {
				return scaleY;
			}
			set {
				scaleY = value;
				RecalculateTransform ();
			}
		}

		/// <summary>
		/// Gets or sets the scale z.
		/// </summary>
		/// <value>The scale z.</value>
		public float ScaleZ {
			get {
				return scaleZ;
			}
			set {
				scaleZ = value;
				RecalculateTransform ();
			}
		}

		/// <summary>
		/// Gets or sets the rotation.
		/// </summary>
		/// <value>The rotation.</value>
		public float Rotation {
			get {
				return rotation;
			}
			set {
				rotation = value;
				RecalculateTransform ();
			}
		}

		/// <summary>
		/// Gets or sets the rotation w.r.t the x-axis.
		/// </summary>
		/// <value>The rotate x.</value>
		public float RotateX {
			get {
				return rotateX;
			}
			set {
				rotateX = value;
				RecalculateTransform ();
			}
		}

		/// <summary>
		/// Gets or sets the rotation w.r.t the y-axis.
		/// </summary>
		/// <value>The rotate y.</value>
		public float RotateY {
			get {
				return rotateY;
			}
			set {
				rotateY = value;
				RecalculateTransform ();
			}
		}

		/// <summary>
		/// Gets or sets the rotation w.r.t the z-axis.
		/// </summary>
		/// <value>The rotate z.</value>
		public float RotateZ {
			// Shares the rotation field with Rotation; both are the Z-axis angle.
			get {
				return rotation;
			}
			set {
				rotation = value;
				RecalculateTransform ();
			}
		}
			
		/// <summary>
		/// Gets or sets the alpha (transparency) component.
		/// </summary>
		/// <value>The alpha.</value>
		public float Alpha {
			get {
				return localAlpha;
			}
			set {
				localAlpha = value;
				gpuDataIsOutOfDate = true;
			}
		}
			
		#endregion


		/// <summary>
		/// Sets the X, Y, and Scale members in one call.
		/// 
		/// Also sets the transformation matrix to
		/// stay un-recalculated on the next update,
		/// to bring another small performance optimization.
		/// </summary>
		/// <param name="X">X.</param>
		/// <param name="Y">Y.</param>
		/// <param name="Scale">Scale.</param>
		public void ForwardSet (float X, float Y, float Scale)
		{
			// Each setter marks GPU data stale; the forward pass below clears the flag right away.
			// Needs a parent, or Parent.WorldTransform throws.
			this.X = X;
			this.Y = Y;
			this.Scale = Scale;
			InternalForwardMatrix (Parent.WorldTransform, Parent.WorldAlpha);
		}

		/// <summary>
		/// Internals the forward matrix.
		/// </summary>
		/// <param name="parentTransform">Parent transform.</param>
		protected virtual void InternalForwardMatrix (OpenTK.Matrix4 parentTransform, float parentAlpha)
		{
			// The subtree is treated as up to date, so the next Render passes no refresh signal
			// from this node.
			gpuDataIsOutOfDate = false;
			foreach (var child in Children) {
				// Row-vector order: local first, then parent. Alpha multiplies the same way, so
				// 0.5 under 0.5 gives 0.25.
				child.InternalForwardMatrix (localTransform * parentTransform, parentAlpha * localAlpha);
			}
		}

	
		/// <summary>
		/// Recalculates the transformation.
		/// </summary>
		private void RecalculateTransform ()
		{
			// Rebuilt from scratch each time, so any shear or Z scale set via LocalTransform is
			// lost. Order is scale, rotate Z, Y, X, then translate; X, Y and Z are read from the
			// old matrix before it is replaced.
			localTransform 
			= Matrix4.Scale (scaleX, scaleY, scaleZ)
				* Matrix4.CreateRotationZ (rotation)
				* Matrix4.CreateRotationY (rotateY)
				* Matrix4.CreateRotationX (rotateX)
				* Matrix4.CreateTranslation (X, Y, Z);
			gpuDataIsOutOfDate = true;
		}


		#region lookup methods

		/// <summary>
		/// Gets the named child object.
		/// </summary>
		/// <returns>The object.</returns>
		/// <param name="name">Name.</param>
		public DisplayObject GetByInstanceName (string name)
		{
			// Direct children only; the first match in child order wins and null names never
			// match.
			return Children.FirstOrDefault (c => c.Name != null ? c.Name.Equals (name) : false);
		}

		/// <summary>
		/// Finds a descendant by name.
		/// </summary>
		/// <returns>The by instance name.</returns>
		/// <param name="name">Name.</param>
		public DisplayObject FindByInstanceName (string name)
		{
			// Includes this object itself; breadth-first order returns the shallowest match.
			return this.DescendantsBreadthFirst ().FirstOrDefault (c => c.Name != null ? c.Name.Equals (name) : false);
		}

		/// <summary>
		/// Finds all descendants of the given type.
		/// </summary>
		/// <returns>The by type.</returns>
		/// <param name="type">Type.</param>
		public IEnumerable<DisplayObject> FindByType (string type)
		{
			// Includes this object; a null Template throws here, unlike the name lookups.
			return this.DescendantsBreadthFirst ().Where (child => child.Template.Equals (type));
		}

		#endregion

		/// <summary>
		/// Transforms a point from world-space to the local-space coordinates of this display object.
		/// </summary>
		/// <returns>The to local.</returns>
		/// <param name="worldPosition">World position.</param>
		public OpenTK.Vector4 GlobalToLocal (OpenTK.Vector4 worldPosition)
		{
			// A non-invertible world transform, such as scale 0, makes Matrix4.Invert throw.
			return Vector4.Transform (worldPosition, Matrix4.Invert (WorldTransform));
		}

		/// <summary>
		/// Transforms a point from the local-space coordinates of this display object to world-space.
		/// The inverse of GlobalToLocal.
		/// </summary>
		/// <returns>The to global.</returns>
		/// <param name="localPosition">Local position.</param>
		public OpenTK.Vector4 LocalToGlobal (OpenTK.Vector4 localPosition)
		{
			return Vector4.Transform (localPosition, WorldTransform);
		}
			
		/// <summary>
		/// Transforms a point from world-space to the local-space coordinates of the this display object.
		/// </summary>
		/// <returns>The to local.</returns>
		/// <param name="worldPosition">World position.</param>
		public PointF GlobalToLocal (PointF worldPosition)
		{
			// Z is 0 and W is 1 so translation applies to the point.
			var point = Vector4.Transform (new Vector4 (worldPosition.X, worldPosition.Y, 0, 1), Matrix4.Invert (WorldTransform));
			return new PointF (point.X, point.Y);
		}

		/// <summary>
		/// Transforms a point from the local-space coordinates of this display object to world-space.
		/// The inverse of GlobalToLocal.
		/// </summary>
		/// <returns>The to global.</returns>
		/// <param name="localPosition">Local position.</param>
		public PointF LocalToGlobal (PointF localPosition)
		{
			var point = Vector4.Transform (new Vector4 (localPosition.X, localPosition.Y, 0, 1), WorldTransform);
			return new PointF (point.X, point.Y);
		}

		/// <summary>
		/// Transforms a point from world-space to the local-space coordinates of the this display object.
		/// </summary>
		/// <returns>The to local.</returns>
		/// <param name="worldX">World x.</param>
		/// <param name="worldY">World y.</param>
		public PointF GlobalToLocal (float worldX, float worldY)
		{
			var point = Vector4.Transform (new Vector4 (worldX, worldY, 0, 1), Matrix4.Invert (WorldTransform));
			return new PointF (point.X, point.Y);
		}

		/// <summary>
		/// Transforms a point from the local-space coordinates of this display object to world-space.
		/// The inverse of GlobalToLocal.
		/// </summary>
		/// <returns>The to global.</returns>
		/// <param name="localX">Local x.</param>
		/// <param name="localY">Local y.</param>
		public PointF LocalToGlobal (float localX, float localY)
		{
			var point = Vector4.Transform (new Vector4 (localX, localY, 0, 1), WorldTransform);
			return new PointF (point.X, point.Y);
		}

		/// <summary>
		/// Transforms a point from world-space to the local-space coordinates of the this display object.
		/// </summary>
		/// <returns>The to local.</returns>
		/// <param name="worldMatrix">World matrix.</param>
		public OpenTK.Matrix4 GlobalToLocal (OpenTK.Matrix4 worldMatrix)
		{
			// Row-vector order: the world matrix is applied first, then the inverse of ours.
			return Matrix4.Mult (worldMatrix, Matrix4.Invert (WorldTransform));
		}

		/// <summary>
		/// Transforms a point from the local-space coordinates of this display object to world-space.
		/// The inverse of GlobalToLocal.
		/// </summary>
		/// <returns>The to global.</returns>
		/// <param name="localMatrix">Local matrix.</param>
		public OpenTK.Matrix4 LocalToGlobal (OpenTK.Matrix4 localMatrix)
		{
			return Matrix4.Mult (localMatrix, WorldTransform);
		}
			
		/// <summary>
		/// Gets the bounds of the containing rectangle of this display object in world-space, and including all its  descendants.
		/// </summary>
		/// <returns>The bounds in world space.</returns>
		public RectangleF GetBoundsInWorldSpace ()
		{
			// Passes identity, so subclasses report bounds in world space; an empty tree gives
			// RectangleF.Empty.
			var rect = GetBoundsImpl (Matrix4.Identity);
			return rect.HasValue ? rect.Value : RectangleF.Empty;
		}
			
		/// <summary>
		/// Gets the bounds of the containing rectangle of this display object, in the coordinate space of
		/// relativeTo (world-space by default), and including all its  descendants.
		/// </summary>
		/// <returns>The bounds.</returns>
		/// <param name="relativeTo">Relative to.</param>
		public RectangleF GetBounds (DisplayObject relativeTo = null)
		{
			// With no argument the bounds come back in this object's own local space, not world
			// space, despite the documentation.
			var globalToLocal = Matrix4.Invert ((relativeTo ?? this).WorldTransform);
			var rect = GetBoundsImpl (globalToLocal);
			return rect.HasValue ? rect.Value : RectangleF.Empty;
		}
			
		/// <summary>
		/// Gets the bounds of the containing rectangle of this display object, in the local space
		/// defined by globalToLocal, and including all its  descendants.
		/// </summary>
		/// <returns>The bounds implementation.</returns>
		/// <param name="globalToLocal">Global to local.</param>
		protected virtual RectangleF? GetBoundsImpl (OpenTK.Matrix4 globalToLocal)
		{
			var rects = Children.Select (x => x.GetBoundsImpl (globalToLocal));
			RectangleF? emptyRect = null;
			// Null means no content: null children are skipped, and if all are null the result
			// stays null.
			return rects.Aggregate (emptyRect, (acc, r) => (acc == null) ? r : (r == null) ? acc : RectangleF.Union (acc.Value, r.Value));
		}

		#region object properties

		/// <summary>
		/// Gets child by the given name.
		/// </summary>
		/// <param name="name">Name.</param>
		public DisplayObject this [string name] {
			get {
				return GetByInstanceName (name);
			}
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the template name.
		/// </summary>
		/// <value>The type.</value>
		public string Template { get; set; }

		/// <summary>
		/// Gets the children.
		/// </summary>
		/// <value>The children.</value>
		public List<DisplayObject> Children { get; protected set; }

		/// <summary>
		/// Gets the last child.
		/// </summary>
		/// <value>The last child.</value>
		public DisplayObject LastChild {
			get {
				if (Children.Count < 1)
					return null;
				return Children [Children.Count - 1];
			}
		}
			
		/// <summary>
		/// Gets or sets the local transform.
		/// </summary>
		/// <value>The local transform.</value>
		public OpenTK.Matrix4 LocalTransform {
			get {
				return localTransform;
			}
			set {
				localTransform = value;
				// Scale is taken as the length of the first two columns of each row: a row (3, 4)
				// gives 5. Z scale and X/Y rotations are not recovered.
				scaleX = (float) Math.Sqrt (value.Row0.X * value.Row0.X + value.Row0.Y * value.Row0.Y);
				scaleY = (float) Math.Sqrt (value.Row1.X * value.Row1.X + value.Row1.Y * value.Row1.Y);
				// Row0 (0, 1) gives atan2(1, 0), a quarter turn in radians.
				float angle = (float) Math.Atan2 (value.Row0.Y, value.Row0.X);
				rotation = angle;
				gpuDataIsOutOfDate = true;
			}
		}
	
		/// <summary>
		/// Gets the world transform, that is, the  transform this object applies to its user in world coordinates.
		/// </summary>
		/// <value>The world transform.</value>
		public OpenTK.Matrix4 WorldTransform {
			get {
				// Recomputed up the whole parent chain on every read, so the cost grows with
				// depth.
				return localTransform * (Parent != null ? Parent.WorldTransform : Matrix4.Identity);
			}
		}

		/// <summary>
		/// Gets the world alpha, that is, the alpha this object applies after its own composed with all of its parents'.
		/// </summary>
		/// <value>The world alpha.</value>
		public float WorldAlpha {
			get {
				return localAlpha * (Parent != null ? Parent.WorldAlpha : 1);
			}
		}
			
		/// <summary>
		/// Gets the parent, a displayObject which 'contains' this one, or null.
		/// </summary>
		/// <value>The parent.</value>
		public DisplayObject Parent { get; private set;	}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="DisplayObject"/> is visible.
		/// </summary>
		/// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
		public bool Visible { get; set; }

		/// <summary>
		/// Gets or sets the shader program.
		/// </summary>
		/// <value>The shader program.</value>
		public Shader Shader { get; set; }

		/// <summary>
		/// Gets or sets the mask object, which can be any display object, and
		/// controls visibility of this object using the stencil buffer.
		/// </summary>
		/// <value>The mask.</value>
		public DisplayObject MaskObject { get; set; }

		#endregion

	}

	/// <summary>
	/// Adds tree traversal functions to DisplayObject.
	/// </summary>
	public static class DisplayObjectExtensions 
	{
		#region Descendant methods

		/// <summary>
		/// Retrieves all descendants of this display object using a
		/// depth-first strategy, and enumerates them.
		/// </summary>
		/// <returns>The depth first.</returns>
		/// <param name="root">Root.</param>
		public static IEnumerable<DisplayObject> DescendantsDepthFirst (this DisplayObject root)
		{
			// Children are pushed in order, so the last child is visited first.
			var nodes = new Stack<DisplayObject> (new[] { root });
			while (nodes.Any ()) {
				DisplayObject node = nodes.Pop ();
				yield return node;
				foreach (var n in node.Children)
					nodes.Push (n);
			}
		}

		/// <summary>
		/// Retrieves all descendants of this display object using a
		/// breadth-first strategy, and enumerates them.
		/// </summary>
		/// <returns>The breadth first.</returns>
		/// <param name="root">Root.</param>
		public static IEnumerable<DisplayObject> DescendantsBreadthFirst (this DisplayObject root)
		{
			// Visits the root, then each level left to right.
			var nodes = new Queue<DisplayObject> (new[] { root });
			while (nodes.Any ()) {
				DisplayObject node = nodes.Dequeue ();
				yield return node;
				foreach (var n in node.Children)
					nodes.Enqueue (n);
			}
		}

		#endregion

		#region logging 

		/// <summary>
		/// Logs the levels of the scene graph, recursively, for inspection and debugging.
		/// </summary>
		/// <param name="displayObject">Display object.</param>
		/// <param name="logResults">If set to <c>true</c> log results.</param>
		public static string InspectHierarchy (this DisplayObject displayObject, bool logResults = true)
		{
			string log = string.Empty;
			RecursivelyInspectHierarchy (ref log, displayObject, 0);
			if (logResults) {
				// The marker line lets the dump be found in device logs.
				Console.WriteLine ("(hiearchy log begins next line)\n#LogHierarchy\n" + log);
			}
			return log;
		}

		/// <summary>
		/// Recursively the log the levels of the scene graph for inspection and debugging.
		/// </summary>
		/// <param name="log">Log.</param>
		/// <param name="displayObject">Display object.</param>
		/// <param name="level">Level.</param>
		private static void RecursivelyInspectHierarchy (ref string log, DisplayObject displayObject, int level = 0)
		{
			if (displayObject == null) {
				return;
			}
			string indentation = string.Empty;
			int i = level;
			// Three spaces for each depth level.
			while (i-- > 0) {
				indentation += "   ";
			}
			string name = string.IsNullOrEmpty (displayObject.Name) ? "{empty}" : displayObject.Name;
			var msg = (displayObject is AnimatedDisplayObject ? ((AnimatedDisplayObject)displayObject).TotalFrames.ToString () : "NA");
			log += indentation + level + " - name: " + name
			+ ", type: " + displayObject + ", template: " + (displayObject.Template) + ", frames: " + msg
			+ ", children: " + displayObject.Children.Count
			+ ", alpha - local: " + displayObject.Alpha + ", world: " + displayObject.WorldAlpha
			+ ", rect: " + displayObject.GetBounds ()
			+ ", scale: " + displayObject.Scale + "\n";
			if (displayObject is AnimatedDisplayObject) {
				foreach (FrameLabel label in ((AnimatedDisplayObject)displayObject).TemplateClip.Labels.Values) {
					log += indentation + level + " - " + name + " - frame label: " + label.Name + "\n";
				}
			}
			level++;
			foreach (DisplayObject child in displayObject.Children) {
				RecursivelyInspectHierarchy (ref log, child, level);
			}
		}

		#endregion
	}
}
