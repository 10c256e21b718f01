/*
 * Computes how a fixed logical canvas maps onto a physical screen: a content scale, centring
 * offsets, the possibly adjusted logical size, and an asset suffix chosen from the scale.
 * FitToScreen picks the scale by strategy, while Size builds a fit with zero offsets directly.
 * CreateView copies the results into a View with an orthographic projection over the logical size,
 * and ScreenToLogical maps physical points back using the same offset and scale.
 */
using System;
using System.Drawing;
using RALTAVIO;

namespace Millipede.Core
{
  public class ScreenFit
  {
    public Size LogicalSize = new Size();
    public Size PhysicalSize = new Size();
    public Point PhysicalOffset = new Point();
    public PointF LogicalOffset = new PointF();

    public ScreenFit()
    {
    }

    public enum ScreenFitStrategy
    {
      ScaleToFill,
      ScaleToFit,
      AdaptToFill
    }

    /// <summary>
    /// Example with logical 1024x768 on a 1200x600 screen: scaleX is 1.171875 and scaleY is
    /// 0.78125. ScaleToFit uses 0.78125, giving physical offset (200, 0) and logical offset (-256,
    /// 0). ScaleToFill uses 1.171875, giving offset (0, -150), so the content overflows vertically.
    /// AdaptToFill keeps 0.78125 but widens the logical size to 1536x768 with no offset.
    /// </summary>
    public static ScreenFit FitToScreen(int logicalWidth, int logicalHeight, int physicalWidth, int physicalHeight, ScreenFitStrategy strategy)
    {
      Size logicalSize = new Size(logicalWidth, logicalHeight);
      Size physicalSize = new Size(physicalWidth, physicalHeight);

			float contentScale = 1.0f;
			float contentScaleX = (float)physicalWidth / logicalWidth;
			float contentScaleY = (float)physicalHeight / logicalHeight;

			switch (strategy)
			{
				case ScreenFitStrategy.ScaleToFill:
					contentScale = Math.Max(contentScaleX, contentScaleY);
					break;

				case ScreenFitStrategy.ScaleToFit:
					contentScale = Math.Min(contentScaleX, contentScaleY);
					break;

				case ScreenFitStrategy.AdaptToFill:
					contentScale = Math.Min(contentScaleX, contentScaleY);
					// The logical size grows along the loose axis so that logical size times scale
					// covers the screen exactly, which is why no offset is computed for this
					// strategy.
					logicalSize.Width = (int)Math.Round(physicalWidth * (1.0f / contentScale));
					logicalSize.Height = (int)Math.Round(physicalHeight * (1.0f / contentScale));
					break;
			}

      Point physicalOffset = Point.Empty;
      PointF logicalOffset = PointF.Empty;

			if (strategy != ScreenFitStrategy.AdaptToFill)
			{
				// Half the leftover physical space centres the content; it is negative when
				// ScaleToFill overflows, and the int cast truncates toward zero.
				physicalOffset = new Point(
					(int)((physicalWidth - logicalSize.Width * contentScale) * 0.5),
					(int)((physicalHeight - logicalSize.Height * contentScale) * 0.5)
				);
				// The same offset expressed in logical units and negated.
				logicalOffset = new PointF(
					-physicalOffset.X / contentScale,
					-physicalOffset.Y / contentScale
				);
			}

			string assetSuffix = GetAssetSuffix(contentScale);

			Logger.Debug("ScreenFit", "Logical {0}\nPhysical {1}\nOffset {2}\nContent Scale {3}\nAssetSuffix {4}",
				logicalSize, physicalSize, physicalOffset, contentScale, assetSuffix);

			return new ScreenFit
			{
				LogicalSize = logicalSize,
				PhysicalSize = physicalSize,
				LogicalOffset = logicalOffset,
				PhysicalOffset = physicalOffset,
				ContentScale = contentScale,
				DefaultAssetSuffix = assetSuffix
			};
		}

		/// <summary>
		/// Fits with zero offsets and rounds the physical size up, e.g. 101x50 at scale 1.5 gives
		/// 152x75.
		/// </summary>
		public static ScreenFit Size(int width, int height, float contentScale = 1.0f)
		{
			return new ScreenFit
			{
				LogicalSize = new Size(width, height),
				PhysicalSize = new Size((int)Math.Ceiling(width * contentScale), (int)Math.Ceiling(height * contentScale)),
				LogicalOffset = new PointF(0, 0),
				PhysicalOffset = new Point(0, 0),
				ContentScale = contentScale,
				DefaultAssetSuffix = ScreenFit.GetAssetSuffix(contentScale)
			};
		}

		/// <summary>
		/// Only a scale strictly above 1.5 picks _x2, so exactly 1.5 still gets _x1.
		/// </summary>
		public static string GetAssetSuffix(float contentScale)
		{
			if (contentScale > 1.5f)
				return "_x2";

			return "_x1";
		}

		public int Width
		{
			get
			{
				return this.LogicalSize.Width;
			}
		}

		public int Height
		{
			get
			{
				return this.LogicalSize.Height;
			}
		}

		public float ContentScale { get; private set; }

		public string DefaultAssetSuffix { get; set; }

		public RALTAVIO.View CreateView()
		{
			var view = new View();
			view.ScreenDimensions = LogicalSize;
			view.PhysicalSize = PhysicalSize;
			view.PhysicalOffset = PhysicalOffset;
			// The projection spans the logical size centred on the origin, with depth from -500 to
			// 500.
			view.ProjectionMatrix = OpenTK.Matrix4.CreateOrthographic(LogicalSize.Width, LogicalSize.Height, -500, 500);
			return view;
		}

		/// <summary>
		/// Inverse of the fit: in the ScaleToFit example, physical x 1000 maps to (1000 - 200) /
		/// 0.78125 = 1024, and points in the left bar come out negative.
		/// </summary>
		public PointF ScreenToLogical(float x, float y)
		{
			return new PointF
			{
				X = (x - PhysicalOffset.X) / ContentScale,
				Y = (y - PhysicalOffset.Y) / ContentScale
			};
		}
  }
}
