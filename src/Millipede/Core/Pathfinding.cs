/*
 * Builds a navigation graph from a list of display objects and answers fewest-hop path queries
 * over it. The constructor links each node to its nearest neighbour in each of four or eight
 * directions. A query snaps the start and target positions to their closest nodes, then runs a
 * breadth-first search over enabled nodes, recording each node's parent so the route can be
 * retraced. The public FindPath then adds off-grid waypoints so the route reaches the real target
 * position. Enable and Disable toggle the node nearest a position, and later searches honour that
 * flag; nodes backed by animated display objects show search progress through labelled frames.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using RALTAVIO;

namespace Millipede.Core
{
	/// <summary>
	/// Simple Pathfinding.
	/// </summary>
	public class Pathfinding : IDisposable
	{

		// indices
		private enum Adjacencies: int
		{
			/// <summary>
			/// The values double as array slots. L, R, T and B occupy 0 to 3, so the four-entry
			/// arrays used without diagonals hold exactly these, while the diagonal entries need
			/// the eight-entry arrays.
			/// </summary>
			L,
			R,
			T,
			B,
			TL,
			TR,
			BL,
			BR,
		}

		// inner node class for the game board
		private class Node
		{
			/// <summary>
			/// Equals the node's position in Nodes and in the source list, and keys the parents
			/// dictionary during a search.
			/// </summary>
			public int Index;
			/// <summary>
			/// Only neighbours being expanded are checked, so a disabled start node is still
			/// searched from, while a disabled target can never be reached.
			/// </summary>
			public bool Enabled;
			public PointF Position;
			/// <summary>
			/// Filled once by the constructor. Links can be one-way, because each node keeps its
			/// own nearest candidate per direction independently of what its neighbour chose.
			/// </summary>
			public List<Node> LinkedNodes;
			/// <summary>
			/// Null when the source object is not an AnimatedDisplayObject, which turns every
			/// DebugDisplay call below into a no-op.
			/// </summary>
			public AnimatedDisplayObject DebugDisplayObject;

			public Node (int index, PointF position, AnimatedDisplayObject debugDisplayObject)
			{
				Index = index;
				Enabled = true;
				Position = position;
				LinkedNodes = new List<Node> ();
				DebugDisplayObject = debugDisplayObject;
			}

			/// <summary>
			/// Each of these helpers shows a search state by stopping the debug object on the frame
			/// with the matching label; "end" marks the start and target nodes.
			/// </summary>
			public void DebugDisplayUnvisited ()
			{
				if (DebugDisplayObject != null) {
					DebugDisplayObject.GotoAndStop ("unvisited");
				}
			}

			public void DebugDisplayVisited ()
			{
				if (DebugDisplayObject != null) {
					DebugDisplayObject.GotoAndStop ("visited");
				}
			}

			public void DebugDisplayTentative ()
			{
				if (DebugDisplayObject != null) {
					DebugDisplayObject.GotoAndStop ("tentative");
				}
			}

			public void DebugDisplayPath ()
			{
				if (DebugDisplayObject != null) {
					DebugDisplayObject.GotoAndStop ("path");
				}
			}

			public void DebugDisplayEnd ()
			{
				if (DebugDisplayObject != null) {
					DebugDisplayObject.GotoAndStop ("end");
				}
			}
		}

		private List<Node> Nodes;
		private bool Diagonal;

		/// <summary>
		/// Create a grid of navigation nodes.
		/// </summary>
		public Pathfinding (List<DisplayObject> nodeObjects, float spacingX, float spacingY, float axisTolerance, bool diagonal = true)
		{
			Nodes = new List<Node> ();
			Diagonal = diagonal;
			// create list of node links (L,R,T,B,TL,TR,BL,BR), and link lengths
			var linkedNodeIndices = new List<int[]> ();
			// Per node and per direction, these hold the candidate index (-1 for none) and its
			// distance; float.MaxValue lets any real distance win the first comparison.
			var linkedNodeLengths = new List<float[]> ();
			// create node list
			for (int n = 0; n < nodeObjects.Count; n++) {
				// index of linked nodes
				if (diagonal) {
					linkedNodeIndices.Add (new int[] { -1, -1, -1, -1, -1, -1, -1, -1 });
				} else {
					linkedNodeIndices.Add (new int[] { -1, -1, -1, -1});
				}
				// distances
				if (diagonal) {
					linkedNodeLengths.Add (new float[] { float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue });
				} else {
					linkedNodeLengths.Add (new float[] { float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue});
				}
				// create node
				Nodes.Add (new Node (n, nodeObjects [n].Position, nodeObjects [n] as AnimatedDisplayObject));
			}
			// join up nearby nodes
			for (int n = 0; n < nodeObjects.Count-1; n++) {
				// Visits each unordered pair once, since m starts after n, and updates both ends
				// at once with opposite directions.
				var nodea = nodeObjects [n];
				for (int m = n + 1; m < nodeObjects.Count; m++) {
					var nodeb = nodeObjects [m];
					float dx = nodeb.X - nodea.X;
					float dy = nodeb.Y - nodea.Y;
					var len = (float)Math.Sqrt (dx * dx + dy * dy);
					// Only pairs inside the spacingX by spacingY box are considered. A pair counts
					// as horizontal when |dy| is under axisTolerance, otherwise as vertical when
					// |dx| is, otherwise as diagonal. The horizontal test runs first, so a pair
					// within tolerance whose dx is exactly zero links in no direction.
					if ((Math.Abs(dx) <= spacingX) && (Math.Abs(dy) <= spacingY)) {
						if (Math.Abs(dy) < axisTolerance) {
							if (dx < 0f) {
								// Strict less-than keeps only the closest candidate per direction,
								// with ties going to the earlier index. Example: with spacing 10
								// and tolerance 1, node 0 at (0,0) and node 1 at (-8,0.5) give dx
								// -8 and dy 0.5, so node 1 becomes node 0's L and node 0 becomes
								// node 1's R, at a length of about 8.02.
								if (len < linkedNodeLengths [n] [(int)Adjacencies.L]) {
									linkedNodeIndices [n] [(int)Adjacencies.L] = m;
									linkedNodeLengths [n] [(int)Adjacencies.L] = len;
								}
								if (len < linkedNodeLengths [m] [(int)Adjacencies.R]) {
									linkedNodeIndices [m] [(int)Adjacencies.R] = n;
									linkedNodeLengths [m] [(int)Adjacencies.R] = len;
								}
							} else if (dx > 0f) {
								if (len < linkedNodeLengths [n] [(int)Adjacencies.R]) {
									linkedNodeIndices [n] [(int)Adjacencies.R] = m;
									linkedNodeLengths [n] [(int)Adjacencies.R] = len;
								}
								if (len < linkedNodeLengths [m] [(int)Adjacencies.L]) {
									linkedNodeIndices [m] [(int)Adjacencies.L] = n;
									linkedNodeLengths [m] [(int)Adjacencies.L] = len;
								}
							}
						} else if (Math.Abs(dx) < axisTolerance) {
							// Negative dy is treated as top, so y grows downward as in screen
							// coordinates.
							if (dy < 0f) {
								if (len < linkedNodeLengths [n] [(int)Adjacencies.T]) {
									linkedNodeIndices [n] [(int)Adjacencies.T] = m;
									linkedNodeLengths [n] [(int)Adjacencies.T] = len;
								}
								if (len < linkedNodeLengths [m] [(int)Adjacencies.B]) {
									linkedNodeIndices [m] [(int)Adjacencies.B] = n;
									linkedNodeLengths [m] [(int)Adjacencies.B] = len;
								}
							} else if (dy > 0f) {
								if (len < linkedNodeLengths [n] [(int)Adjacencies.B]) {
									linkedNodeIndices [n] [(int)Adjacencies.B] = m;
									linkedNodeLengths [n] [(int)Adjacencies.B] = len;
								}
								if (len < linkedNodeLengths [m] [(int)Adjacencies.T]) {
									linkedNodeIndices [m] [(int)Adjacencies.T] = n;
									linkedNodeLengths [m] [(int)Adjacencies.T] = len;
								}
							}
						} else if (diagonal) {
							if (dx < 0f && dy < 0f) {
								if (len < linkedNodeLengths [n] [(int)Adjacencies.TL]) {
									linkedNodeIndices [n] [(int)Adjacencies.TL] = m;
									linkedNodeLengths [n] [(int)Adjacencies.TL] = len;
								}
								if (len < linkedNodeLengths [m] [(int)Adjacencies.BR]) {
									linkedNodeIndices [m] [(int)Adjacencies.BR] = n;
									linkedNodeLengths [m] [(int)Adjacencies.BR] = len;
								}
							} else if (dx > 0f && dy < 0f) {
								if (len < linkedNodeLengths [n] [(int)Adjacencies.TR]) {
									linkedNodeIndices [n] [(int)Adjacencies.TR] = m;
									linkedNodeLengths [n] [(int)Adjacencies.TR] = len;
								}
								if (len < linkedNodeLengths [m] [(int)Adjacencies.BL]) {
									linkedNodeIndices [m] [(int)Adjacencies.BL] = n;
									linkedNodeLengths [m] [(int)Adjacencies.BL] = len;
								}
							} else if (dx < 0f && dy > 0f) {
								if (len < linkedNodeLengths [n] [(int)Adjacencies.BL]) {
									linkedNodeIndices [n] [(int)Adjacencies.BL] = m;
									linkedNodeLengths [n] [(int)Adjacencies.BL] = len;
								}
								if (len < linkedNodeLengths [m] [(int)Adjacencies.TR]) {
									linkedNodeIndices [m] [(int)Adjacencies.TR] = n;
									linkedNodeLengths [m] [(int)Adjacencies.TR] = len;
								}
							} else if (dx > 0f && dy > 0f) {
								if (len < linkedNodeLengths [n] [(int)Adjacencies.BR]) {
									linkedNodeIndices [n] [(int)Adjacencies.BR] = m;
									linkedNodeLengths [n] [(int)Adjacencies.BR] = len;
								}
								if (len < linkedNodeLengths [m] [(int)Adjacencies.TL]) {
									linkedNodeIndices [m] [(int)Adjacencies.TL] = n;
									linkedNodeLengths [m] [(int)Adjacencies.TL] = len;
								}
							}
						}
					}
				}
			}
			// populate the nodes
			for (int n = 0; n < Nodes.Count; n++) {
				// Converts the index arrays into direct references in L, R, T, B order, then the
				// diagonals; the diagonal slots are read only when they exist.
				var node = Nodes [n];
				int[] indexList = linkedNodeIndices [n];
				if (indexList [(int)Adjacencies.L] != -1) {
					node.LinkedNodes.Add (Nodes [indexList [(int)Adjacencies.L]]);
				}
				if (indexList [(int)Adjacencies.R] != -1) {
					node.LinkedNodes.Add (Nodes [indexList [(int)Adjacencies.R]]);
				}
				if (indexList [(int)Adjacencies.T] != -1) {
					node.LinkedNodes.Add (Nodes [indexList [(int)Adjacencies.T]]);
				}
				if (indexList [(int)Adjacencies.B] != -1) {
					node.LinkedNodes.Add (Nodes [indexList [(int)Adjacencies.B]]);
				}
				if (diagonal) {
					if (indexList [(int)Adjacencies.TL] != -1) {
						node.LinkedNodes.Add (Nodes [indexList [(int)Adjacencies.TL]]);
					}
					if (indexList [(int)Adjacencies.TR] != -1) {
						node.LinkedNodes.Add (Nodes [indexList [(int)Adjacencies.TR]]);
					}
					if (indexList [(int)Adjacencies.BL] != -1) {
						node.LinkedNodes.Add (Nodes [indexList [(int)Adjacencies.BL]]);
					}
					if (indexList [(int)Adjacencies.BR] != -1) {
						node.LinkedNodes.Add (Nodes [indexList [(int)Adjacencies.BR]]);
					}
				}
			}
		}

		/// <summary>
		/// Find the nearest pathfinding node given an arbitrary position.
		/// </summary>
		private Node GetNearestNode (float x, float y)
		{
			return GetNearestNode (new PointF (x, y));
		}

		/// <summary>
		/// Find the nearest pathfinding node given an arbitrary position.
		/// </summary>
		private Node GetNearestNode (PointF position)
		{
			// Linear scan over all nodes, disabled ones included. Strict less-than keeps the first
			// of equally close nodes, and an empty list yields null.
			Node nearestNode = null;
			var minimum = float.MaxValue;
			foreach (var node in Nodes) {
				if (node != null) {
					var distance = MilliMath.Length (MilliMath.Subtract (position, node.Position));
					if (distance < minimum) {
						nearestNode = node;
						minimum = distance;
					}
				}
			}
			return nearestNode;
		}

		/// <summary>
		/// Find a path from a start position to the specified target.
		/// </summary>
		public List<PointF> FindPath (float startX, float startY, float targetX, float targetY)
		{
			return FindPath (new PointF (startX, startY), new PointF (targetX, targetY));
		}

		/// <summary>
		/// Find a path from a start position to the specified target.
		/// </summary>
		public List<PointF> FindPath (PointF start, PointF target)
		{
			// Both ends snap to their nearest node regardless of Enabled.
			var startNode = GetNearestNode (start);
			var targetNode = GetNearestNode (target);
			var path = FindPath (startNode, targetNode);
			if (path == null) {
				return null;
			}
			// Diagonal mode goes straight from the target node to the target. The start position
			// is not prepended, so the path begins at the start node.
			if (Diagonal) {
				// Add target position
				if (MilliMath.LengthSquared (MilliMath.Subtract (target, targetNode.Position)) > 0f) {
					path.Add (target);
				}
			} else {
				// Add off grid entrance/exit traversal points
				var startOffset = MilliMath.Subtract (startNode.Position, start);
				// Moves stay on the axes here. An extra corner point is inserted only when the
				// start lies off the node on both axes, and it aligns first along the smaller
				// offset. Example: start (10,3) and node (0,0) give offset (-10,-3); |x| is not
				// smaller, so (10,0) is inserted, giving a vertical step then a horizontal run.
				if ((Math.Abs (startOffset.X) >= float.Epsilon) && (Math.Abs (startOffset.Y) >= float.Epsilon)) {
					if (Math.Abs (startOffset.X) < Math.Abs (startOffset.Y)) {
						path.Insert (0, new PointF (startNode.Position.X, start.Y));
					} else {
						path.Insert (0, new PointF (start.X, startNode.Position.Y));
					}
				}
				var endOffset = MilliMath.Subtract (target, targetNode.Position);
				if (MilliMath.LengthSquared (endOffset) > 0f) {
					// Leaves the node along the larger offset first. Example: node (5,0) and
					// target (8,1) give offset (3,1), so (8,0) is added, then (8,1).
					if (Math.Abs (endOffset.X) > Math.Abs (endOffset.Y)) {
						path.Add (new PointF (target.X, targetNode.Position.Y));
					} else {
						path.Add (new PointF (targetNode.Position.X, target.Y));
					}
					// Add target position
					path.Add (target);
				}
			}
			return path;
		}

		/// <summary>
		/// Breadth-first search over unweighted links, so the result has the fewest hops rather
		/// than the shortest length. The list runs from startNode to targetNode and is null when
		/// the target is unreachable.
		/// </summary>
		private List<PointF> FindPath (Node startNode, Node targetNode)
		{
			ResetDebugNodes ();
			// tentatives works as a FIFO queue through front removal, and parents doubles as the
			// visited set; startNode is not seeded in it.
			var tentatives = new List<Node> { startNode };
			var parents = new Dictionary<int, Node> ();
			// map visual aids
			startNode.DebugDisplayEnd ();
			targetNode.DebugDisplayEnd ();
			// find
			while (tentatives.Count > 0) {
				// grab first
				var tentative = tentatives [0];
				tentatives.RemoveAt (0);
				foreach (var node in tentative.LinkedNodes) {
					// only bother with enabled nodes
					if (node.Enabled) {
						// only bother with unvisited nodes
						if (!parents.ContainsKey (node.Index)) {
							parents.Add (node.Index, tentative);
							// if we find target, retrace path back to our origin
							if (node == targetNode) {
								var path = new List<PointF> ();
								Node successor = node;
								// Walks parent links back from the target, adding positions
								// target-first. Each parent is marked as path, startNode included,
								// which is why startNode is re-marked as an end afterwards.
								while (successor != startNode) {
									path.Add (successor.Position);
									successor = parents [successor.Index];
									// map visual aids
									successor.DebugDisplayPath ();
								}
								// map visual aids
								startNode.DebugDisplayEnd ();
								path.Add (startNode.Position);
								// Reversal puts the list in start-to-target order.
								path.Reverse ();
								return path;
							}
							// add to queue
							node.DebugDisplayTentative ();
							tentatives.Add (node);
						}
					}
				}
				// map visual aids
				if (tentative != startNode) {
					tentative.DebugDisplayVisited ();
				}
			}
			return null;
		}

		/// <summary>
		/// Clears the marks from any previous search before a new one starts.
		/// </summary>
		private void ResetDebugNodes ()
		{
			foreach (var node in Nodes) {
				node.DebugDisplayUnvisited ();
			}
		}

		/// <summary>
		/// Activate the nearest navigation node for this position.
		/// </summary>
		public void Enable (PointF position)
		{
			// Toggles only the single nearest node. The graph links are unchanged, so searches
			// simply skip it as a neighbour.
			GetNearestNode (position).Enabled = true;
		}

		/// <summary>
		/// De-activate the nearest navigation node for this position.
		/// </summary>
		public void Disable (PointF position)
		{
			GetNearestNode (position).Enabled = false;
		}

		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose ()
		{
		}
	}
}
