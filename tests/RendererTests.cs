/*
 * Tests the RALTAVIO renderer through the stack GameHost builds. It covers library templates read
 * from JSON and from a binary file written by the test, scene-graph transforms and bounds, clip
 * frames and labels. It also checks the drawn output of blocks, gradients, meshes, render
 * textures, post-processing, masks and textures. Drawing tests add objects under host.Node.View,
 * call host.Frame to render and read pixels back in view coordinates, where the cleared background
 * reads as Black. The local Start loads a library under the name "test" before each test body. The
 * last test checks how the resource pool counts handles and drops released resources.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Millipede.Core;
using OpenTK;
using RALTAVIO;
using Xunit;

namespace Millipede.Tests
{
    /// <summary>
    /// The jobs of the RALTAVIO renderer, drawn through the stack that the example builds and read
    /// back from the GL context (1024x768 pixels, scale 1).
    /// </summary>
    public class RendererTests
    {
        /// <summary>
        /// Expected RGBA bytes in the order Pixel returns them; Black is what pixels with nothing
        /// drawn on them read.
        /// </summary>
        static readonly byte[] Red = { 255, 0, 0, 255 }, Blue = { 0, 0, 255, 255 }, Black = { 0, 0, 0, 255 };

        /// <summary>
        /// Every host here loads its library as "test"; the binary test passes its own file and
        /// format.
        /// </summary>
        static GameHost Start(string resource = "library.json", LibraryManager.LibraryFormat format = LibraryManager.LibraryFormat.JSON)
        {
            var host = GameHost.Start();
            host.Commander.LibraryManager.LoadLibrary(resource, "test", format: format);
            return host;
        }

        /// <summary>
        /// Shared by the JSON and binary tests, so both formats must give the same templates,
        /// positions and frame counts.
        /// </summary>
        static void AssertTemplates(LibraryManager library)
        {
            var sprite = library.LoadFromTemplate("red");
            Assert.IsType<ImageDisplayObject>(sprite);
            // The sheet grows every image by half a pixel on each side.
            Assert.Equal(new SizeF(33, 33), sprite.GetBounds().Size);

            // pair's entries match the binary library's: "left" uses the red sprite and "right"
            // sits at (40, 0).
            var pair = Assert.IsType<AnimatedDisplayObject>(library.LoadFromTemplate("pair"));
            Assert.Equal(new PointF(40, 0), pair.GetByInstanceName("right").Position);
            Assert.Equal("red", pair.GetByInstanceName("left").Template);
            // Written as a sum, this expects walk's "last" label to span one frame, while "first"
            // spans two.
            Assert.Equal(3, ((AnimatedDisplayObject)library.LoadFromTemplate("walk")).TotalFramesForLabel("last") + 2);
            Assert.Equal(2, ((AnimatedDisplayObject)library.LoadFromTemplate("walk")).TotalFramesForLabel("first"));

            // An unknown template name gives null rather than throwing.
            Assert.Null(library.LoadFromTemplate("missing"));
            Assert.False(library.TemplateExists("missing"));
        }

        [Fact]
        public void JsonLibraryGivesSpritesAndClipsUntilUnloaded()
        {
            using (var host = Start())
            {
                var library = host.Commander.LibraryManager;
                AssertTemplates(library);

                // Unloading by resource name removes the templates that library brought, so they
                // no longer exist or load.
                library.UnloadLibrary("library.json");
                Assert.False(library.TemplateExists("red"));
                Assert.Null(library.LoadFromTemplate("pair"));
            }
        }

        /// <summary>
        /// Writes a string reference as a ushort index into the string table, counted from 1:
        /// "atlas" is 1 and "last" is 10. A value missing from the table gives IndexOf's -1, which
        /// is written as 0.
        /// </summary>
        static void String(BinaryWriter writer, string[] strings, string value)
        {
            writer.Write((ushort)(Array.IndexOf(strings, value) + 1));
        }

        [Fact]
        public void BinaryLibraryGivesTheSameTemplates()
        {
            // The JSON library's sprites and its "pair" and "walk" clips, in the binary format.
            var strings = new[] { "atlas", "red", "blue", "left", "right", "body", "pair", "walk", "first", "last" };
            var data = new MemoryStream();
            using (var writer = new BinaryWriter(data))
            {
                // Two zero ints, then the string table: its count, then each string as a ushort
                // byte length followed by its UTF-8 bytes.
                writer.Write(0);
                writer.Write(0);
                writer.Write((ushort)strings.Length);
                foreach (var s in strings)
                {
                    writer.Write((ushort)s.Length);
                    writer.Write(Encoding.UTF8.GetBytes(s));
                }
                // One atlas, named by string reference and followed by two floats, then its two
                // images, each a name and eight floats; red's and blue's floats differ only in the
                // u offset, 0 and 0.5.
                writer.Write((ushort)1);
                String(writer, strings, "atlas");
                writer.Write(64f);
                writer.Write(1f);
                writer.Write((ushort)2);
                foreach (var image in new[] { new { name = "red", u = 0f }, new { name = "blue", u = 0.5f } })
                {
                    String(writer, strings, image.name);
                    foreach (var f in new[] { 0f, 0f, 32f, 32f, image.u, 0f, image.u + 0.5f, 0.5f })
                        writer.Write(f);
                }
                // Three entries, each a template name, an instance name, seven floats whose first
                // is the x that AssertTemplates reads for "right" (40), and then a zero ushort.
                var entries = new[] { new { t = "red", n = "left", x = 0f }, new { t = "blue", n = "right", x = 40f }, new { t = "red", n = "body", x = 0f } };
                writer.Write((ushort)entries.Length);
                foreach (var entry in entries)
                {
                    String(writer, strings, entry.t);
                    String(writer, strings, entry.n);
                    foreach (var f in new[] { entry.x, 0f, 1f, 0f, 0f, 1f, 1f })
                        writer.Write(f);
                    writer.Write((ushort)0);
                }
                writer.Write((ushort)2);
                writer.Write((ushort)2);
                writer.Write((ushort)1);
                writer.Write((ushort)2);
                writer.Write((ushort)1);
                writer.Write((ushort)3);
                writer.Write((ushort)2);
                // The "pair" and "walk" clips by name; walk carries the label names "first" and
                // "last" at the end.
                String(writer, strings, "pair");
                writer.Write((ushort)1);
                writer.Write((ushort)1);
                writer.Write((ushort)0);
                String(writer, strings, "walk");
                writer.Write((ushort)3);
                writer.Write(new ushort[] { 2, 2, 2 }.SelectMany(BitConverter.GetBytes).ToArray());
                writer.Write((ushort)2);
                String(writer, strings, "first");
                writer.Write((ushort)1);
                String(writer, strings, "last");
                writer.Write((ushort)3);
            }
            // The file goes under the output folder so that loading "library.bin" as "test" finds
            // it; MemoryStream.ToArray still works after the writer has closed the stream.
            File.WriteAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets", "assets", "test", "library.bin"), data.ToArray());

            using (var host = Start("library.bin", LibraryManager.LibraryFormat.TK421Binary))
                AssertTemplates(host.Commander.LibraryManager);
        }

        [Fact]
        public void SceneGraphPlacesChildrenUnderTheirParents()
        {
            // No host is needed: these checks use only the transform math of plain DisplayObjects.
            var parent = new DisplayObject { X = 100, Y = 50 };
            var a = new DisplayObject { Name = "a" };
            var b = new DisplayObject { Name = "b", X = 10, Y = 20 };
            var c = new DisplayObject { Name = "c" };
            parent.AddChild(a);
            parent.AddChild(b);
            // InsertChildAt(c, 0) puts c first, and BringToFront moves it to the end of the list.
            parent.InsertChildAt(c, 0);
            Assert.Equal(new[] { "c", "a", "b" }, parent.Children.Select(o => o.Name));
            parent.BringToFront(c);
            Assert.Equal(new[] { "a", "b", "c" }, parent.Children.Select(o => o.Name));
            // RemoveChild clears the parent link, and FindByInstanceName reaches "deep", which is
            // a child of b rather than of parent.
            parent.RemoveChild(a);
            Assert.Null(a.Parent);
            Assert.Same(b, parent.GetByInstanceName("b"));
            b.AddChild(new DisplayObject { Name = "deep" });
            Assert.NotNull(parent.FindByInstanceName("deep"));

            // Point (5, 5) in b is (100 + 10 + 5, 50 + 20 + 5) = (115, 75); GlobalToLocal maps it
            // back, compared to three decimals.
            Assert.Equal(new PointF(115, 75), b.LocalToGlobal(5, 5));
            var local = b.GlobalToLocal(new PointF(115, 75));
            Assert.Equal(5f, local.X, 3);
            Assert.Equal(5f, local.Y, 3);
            // With the parent scaled by 2, b's origin is (100 + 2 * 10, 50 + 2 * 20) = (120, 90).
            // A quarter turn of b sends its local (1, 0) along the y axis, scaled to length 2,
            // giving (120, 92).
            parent.Scale = 2;
            Assert.Equal(new PointF(120, 90), b.LocalToGlobal(0, 0));
            b.Rotation = (float)(Math.PI / 2);
            var turned = b.LocalToGlobal(1, 0);
            Assert.Equal(120f, turned.X, 3);
            Assert.Equal(92f, turned.Y, 3);
            b.Alpha = 0.5f;
            b.Visible = false;
            Assert.Equal(0.5f, b.Alpha);
            Assert.False(b.Visible);
        }

        [Fact]
        public void BoundsOfASpriteInItsParentAndTheWorld()
        {
            using (var host = Start())
            {
                // The sprite's 33x33 bounds begin half a pixel before its position, so at x 10 in
                // a parent at (100, 50) they start at (9.5, -0.5) in the parent and at (109.5,
                // 49.5) before the root's offset.
                var parent = new DisplayObject { X = 100, Y = 50 };
                var sprite = host.Commander.LoadFromTemplate("red");
                sprite.X = 10;
                parent.AddChild(sprite);
                host.Node.View.AddChild(parent);

                Assert.Equal(new RectangleF(9.5f, -0.5f, 33, 33), sprite.GetBounds(parent));
                var world = sprite.GetBoundsInWorldSpace();
                // The root sits at minus half the screen, so world space is centred.
                Assert.Equal(new RectangleF(109.5f - 512, 49.5f - 384, 33, 33), world);
            }
        }

        [Fact]
        public void ClipStepsThroughItsFramesLabelsAndActions()
        {
            using (var host = Start())
            {
                // walk has three frames: Play and three updates step through 1, 2, 3 and back to
                // 1, and the action added on "last" runs once in that pass.
                var walk = (AnimatedDisplayObject)host.Commander.LoadFromTemplate("walk");
                host.Node.View.AddChild(walk);
                var seen = new System.Collections.Generic.List<int>();
                var actions = 0;
                var completed = 0;
                walk.AddAction(() => actions++, "last", 1);
                walk.Play();
                seen.Add(walk.CurrentFrame);
                for (var i = 0; i < 3; i++)
                {
                    host.Commander.UpdateAnimation();
                    seen.Add(walk.CurrentFrame);
                }
                Assert.Equal(new[] { 1, 2, 3, 1 }, seen);
                Assert.Equal(1, actions);
                // The body entry sits at (0, 0) on frame 1 and at (10, 0) on frame 2, which is
                // checked below.
                Assert.Equal(new PointF(0, 0), walk.GetByInstanceName("body").Position);

                // GotoAndStop by label goes to frame 3, where the body shows the blue sprite; an
                // update leaves a stopped clip on its frame.
                walk.GotoAndStop("last");
                Assert.Equal("last", walk.CurrentLabel);
                Assert.Equal("blue", walk.GetByInstanceName("body").Template);
                host.Commander.UpdateAnimation();
                Assert.Equal(3, walk.CurrentFrame);

                walk.GotoAndStop(2);
                Assert.Equal(new PointF(10, 0), walk.GetByInstanceName("body").Position);

                // "first" runs to the frame before "last".
                walk.GotoAndPlay("first", AnimatedDisplayObject.AnimationPlayOnce, clip => completed++);
                // Played once from "first", the clip is on frame 1; after two updates it is on
                // frame 2, where it stops and calls the completion callback once.
                Assert.Equal(1, walk.CurrentFrame);
                host.Commander.UpdateAnimation();
                host.Commander.UpdateAnimation();
                Assert.Equal(2, walk.CurrentFrame);
                Assert.Equal(1, completed);
                Assert.False(walk.Playing);

                // Played from frame 3, the test expects the clip to still show frame 3 after an
                // update.
                walk.GotoAndPlay(3);
                host.Commander.UpdateAnimation();
                Assert.Equal(3, walk.CurrentFrame);

                // A nested clip kept from one frame to the next goes to the frame its entry asks for.
                var hero = (AnimatedDisplayObject)host.Commander.LoadFromTemplate("hero");
                // On hero's frame 2, its entry asks for legs at frame 3.
                hero.GotoAndStop(2);
                Assert.Equal(3, ((AnimatedDisplayObject)hero.GetByInstanceName("legs")).CurrentFrame);
            }
        }

        [Fact]
        public void BlockDrawsItsColourOverItsArea()
        {
            using (var host = Start())
            {
                // The block at (100, 100) sized 50x40 covers x 100..149 and y 100..139, so (101,
                // 139) is inside while (151, 120) and (125, 141) fall just outside.
                var block = new Block1138DisplayObject(new Vector2(100, 100), new Vector2(50, 40), Color.Lime);
                host.Node.View.AddChild(block);
                // other sits at x 300 with nothing in it; moving the block under it shifts the
                // block by 300, to x 400..449.
                var other = new DisplayObject { X = 300 };
                host.Node.View.AddChild(other);
                host.Frame();
                Assert.Equal(new byte[] { 0, 255, 0, 255 }, host.Pixel(125, 120));
                Assert.Equal(new byte[] { 0, 255, 0, 255 }, host.Pixel(101, 139));
                Assert.Equal(Black, host.Pixel(151, 120));
                Assert.Equal(Black, host.Pixel(125, 141));

                // Moved to another parent, it is drawn under that parent from the next frame.
                other.AddChild(block);
                host.Frame();
                Assert.Equal(new byte[] { 0, 255, 0, 255 }, host.Pixel(425, 120));
                Assert.Equal(Black, host.Pixel(125, 120));
            }
        }

        [Fact]
        public void GradientRunsFromItsFirstColourToItsSecond()
        {
            using (var host = Start())
            {
                // Red at the left edge and blue at the right, over 200 pixels; the checks allow a
                // margin because pixels 2 or 3 from each end are already blended a little.
                host.Node.View.AddChild(new GradientDisplayObject(new Vector2(100, 100), new Vector2(200, 50), Color.Red, Color.Blue));
                host.Frame();
                var left = host.Pixel(102, 125);
                var right = host.Pixel(297, 125);
                Assert.True(left[0] > 240 && left[2] < 15, string.Join(",", left));
                Assert.True(right[2] > 240 && right[0] < 15, string.Join(",", right));
            }
        }

        [Fact]
        public void CharacterSendsNestedClipsToItsFrameLabel()
        {
            using (var host = Start())
            {
                // Built with the frame label "last", the character sends legs to frame 3, where
                // body shows blue, while hat stays at frame 1.
                var character = CharacterDisplayObject.FromAnimatedDisplayObject((AnimatedDisplayObject)host.Commander.LoadFromTemplate("hero"), "last");
                var legs = (AnimatedDisplayObject)character.GetByInstanceName("legs");
                Assert.Equal(3, legs.CurrentFrame);
                Assert.Equal("blue", legs.GetByInstanceName("body").Template);
                Assert.Equal(1, ((AnimatedDisplayObject)character.GetByInstanceName("hat")).CurrentFrame);

                // Without a frame label the nested clips keep their own frames.
                var plain = CharacterDisplayObject.FromAnimatedDisplayObject((AnimatedDisplayObject)host.Commander.LoadFromTemplate("hero"));
                Assert.Equal(1, ((AnimatedDisplayObject)plain.GetByInstanceName("legs")).CurrentFrame);
            }
        }

        /// <summary>
        /// Texture sampling can blend neighbouring texels, so red is judged by thresholds rather
        /// than exact bytes.
        /// </summary>
        static bool IsRed(byte[] pixel)
        {
            return pixel[0] > 200 && pixel[1] < 40 && pixel[2] < 40;
        }

        [Fact]
        public void MeshesDrawTheirTextureMoveARowAndSplitInTwo()
        {
            using (var host = Start())
            {
                // A 2x2 mesh of the 32x32 red sprite at (100, 100) ends at y 132, so (116, 145)
                // starts out black.
                var mesh = host.Commander.LibraryManager.MeshFromImage("red", 2, 2);
                mesh.X = 100;
                mesh.Y = 100;
                host.Node.View.AddChild(mesh);
                host.Frame();
                Assert.True(IsRed(host.Pixel(116, 116)));
                Assert.Equal(Black, host.Pixel(116, 145));

                // SetY(u, 1, 20) is called for each u of 0, 0.5 and 1; the test expects the
                // changed mesh to reach (116, 145) afterwards.
                foreach (var u in new[] { 0f, 0.5f, 1f })
                    mesh.SetY(u, 1f, 20f);
                host.Frame();
                Assert.True(IsRed(host.Pixel(116, 145)));

                var sprite = (ImageDisplayObject)host.Commander.LoadFromTemplate("red");
                var whole = new SliceableMeshDisplayObject(sprite.Texture, sprite);
                // SplitMiddle gives two pieces, which the test places at x 300 and 340 so a gap
                // lies between them.
                var halves = whole.SplitMiddle();
                Assert.Equal(2, halves.Length);
                halves[0].X = 300;
                halves[0].Y = 100;
                halves[1].X = 340;
                halves[1].Y = 100;
                host.Node.View.AddChild(halves[0]);
                host.Node.View.AddChild(halves[1]);
                host.Frame();
                // Each half covers 16 pixels of the 32, with the 40 pixel gap between them.
                Assert.True(IsRed(host.Pixel(308, 116)) ^ IsRed(host.Pixel(324, 116)));
                // XOR: in each piece exactly one of the samples 8 and 24 pixels in is red,
                // whichever side each half holds, and (335, 116) lies in the gap, past 332 and
                // before 340.
                Assert.True(IsRed(host.Pixel(348, 116)) ^ IsRed(host.Pixel(364, 116)));
                Assert.Equal(Black, host.Pixel(335, 116));

                // A line that only touches a corner leaves the mesh whole.
                var square = new SliceableMeshDisplayObject(sprite.Texture, new[] { new Vector4(0, 0, 0, 1), new Vector4(10, 0, 0, 1), new Vector4(10, 10, 0, 1), new Vector4(0, 10, 0, 1) }, new Vector2[4], new ushort[] { 0, 1, 2, 0, 2, 3 });
                // The line from (-10, 10) to (10, -10) passes through (0, 0), the square's corner,
                // and through no other point of it, so Split returns one piece.
                Assert.Single(square.Split(new PointF(-10, 10), new PointF(10, -10)));
            }
        }

        [Fact]
        public void RenderTextureShowsWhatWasRenderedIntoItUntilClearedOrErased()
        {
            using (var host = Start())
            {
                // The layer covers 64x64 pixels at (100, 100), so x and y run from 100 to 163.
                var layer = new RenderTextureDisplayObject(new Rectangle(100, 100, 64, 64));
                host.Node.View.AddChild(layer);
                // Drawn in the same world space as the layer: the root's origin is the screen's
                // top-left corner.
                var stage = new DisplayObject { X = -512, Y = -384 };
                var block = new Block1138DisplayObject(new Vector2(100, 100), new Vector2(64, 64), Color.Red);
                stage.AddChild(block);

                // Rendering stage into the layer and drawing a frame gives red at (132, 132)
                // inside the layer and black at (170, 132), past its right edge.
                layer.RenderObjectToTexture(stage);
                host.Frame();
                Assert.True(IsRed(host.Pixel(132, 132)));
                Assert.Equal(Black, host.Pixel(170, 132));

                // Clear empties the layer; rendering again and then erasing the same object also
                // leaves it without red.
                layer.Clear();
                host.Frame();
                Assert.False(IsRed(host.Pixel(132, 132)));

                layer.RenderObjectToTexture(stage);
                layer.EraseObjectFromTexture(stage, false);
                host.Frame();
                Assert.False(IsRed(host.Pixel(132, 132)));
            }
        }

        [Fact]
        public void PostProcessingDrawsTheSceneThroughTheFullScreenShader()
        {
            using (var host = Start())
            {
                // Centred vertically, so it lands in the same place whichever way the texture is read.
                host.Node.View.AddChild(new Block1138DisplayObject(new Vector2(100, 334), new Vector2(100, 100), Color.Red));
                // The target spans the whole 1024x768 view. The blue clear is set before
                // BeginRender, yet the test expects (500, 384) to read black, not blue, after
                // EndRender.
                var target = new PostProcessingRenderTarget(new Rectangle(0, 0, 1024, 768), host.Commander.Screen.CreateView());
                target.InitialiseState();
                OpenTK.Graphics.ES20.GL.ClearColor(0, 0, 1, 1);
                OpenTK.Graphics.ES20.GL.Clear(OpenTK.Graphics.ES20.ClearBufferMask.ColorBufferBit);

                // Between BeginRender and EndRender, ExternalRender draws the scene into the
                // target, where the red block spans x 100..199 and y 334..433, around row 384.
                target.BeginRender();
                host.Commander.ExternalRender();
                // A quad queued on the target itself, in its clip space: the right quarter.
                new Block1138DisplayObject(new Vector2(0.5f, -1), new Vector2(0.5f, 2), Color.Lime).Render(target, true);
                target.EndRender();

                // The lime quad covers clip x 0.5 to 1, which is pixels 768 to 1023, so (900, 384)
                // reads lime.
                Assert.True(IsRed(host.Pixel(150, 384)));
                Assert.Equal(Black, host.Pixel(500, 384));
                Assert.Equal(new byte[] { 0, 255, 0, 255 }, host.Pixel(900, 384));
                target.Dispose();
            }
        }

        [Fact]
        public void MaskShowsOnlyTheChildrenInsideIt()
        {
            using (var host = Start())
            {
                var masked = new DisplayObject();
                // The mask is hidden, yet masked still uses its area, 100..199 on both axes.
                var mask = new Block1138DisplayObject(new Vector2(100, 100), new Vector2(100, 100), Color.White) { Visible = false };
                host.Node.View.AddChild(mask);
                masked.MaskObject = mask;
                masked.AddChild(new Block1138DisplayObject(new Vector2(120, 120), new Vector2(40, 40), Color.Red));
                masked.AddChild(new Block1138DisplayObject(new Vector2(300, 120), new Vector2(40, 40), Color.Red));
                host.Node.View.AddChild(masked);
                host.Frame();

                // The first red block lies inside the mask and shows; the second, at x 300, is
                // outside and cut. (110, 110) is inside the mask but under no child, and the
                // hidden mask draws nothing there itself.
                Assert.True(IsRed(host.Pixel(140, 140)));
                Assert.Equal(Black, host.Pixel(320, 140));
                Assert.Equal(Black, host.Pixel(110, 110));
            }
        }

        [Fact]
        public void ShadersIncludeFilesAndTexturesComeFromColoursDataOrTheFallback()
        {
            using (var host = Start())
            {
                // Include.vsh holds only an include of Shader.vsh, so the effect gets that
                // shader's uniforms; a missing file throws FileNotFoundException.
                File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets", "Include.vsh"), "#include \"Shader.vsh\"\n");
                var effect = host.Commander.EffectManager.LoadEffect("Include.vsh", "Shader.fsh", true);
                Assert.True(effect.HasUniform("proj") && effect.HasUniform("tex0"));
                Assert.False(effect.HasUniform("missing"));
                Assert.Throws<FileNotFoundException>(() => host.Commander.EffectManager.LoadEffect("Missing.vsh", "Shader.fsh", true));

                var textures = host.Commander.TextureManager;
                var magenta = textures.CreateTexture(4, 4, Color.Magenta);
                Assert.Equal(new SizeF(4, 4), magenta.Dimensions);
                // Two RGBA texels, red then blue, stretched over 40 pixels: (103, 20) samples the
                // red half and (137, 20) the blue half.
                var stripes = textures.CreateTextureFromData(new byte[] { 255, 0, 0, 255, 0, 0, 255, 255 }, 2, 1);
                host.Node.View.AddChild(new ImageDisplayObject(magenta, new Vector2(10, 10), new Vector2(20, 20)));
                host.Node.View.AddChild(new ImageDisplayObject(stripes, new Vector2(100, 10), new Vector2(40, 20)));
                host.Frame();
                Assert.Equal(new byte[] { 255, 0, 255, 255 }, host.Pixel(20, 20));
                Assert.True(IsRed(host.Pixel(103, 20)));
                Assert.Equal(Blue, host.Pixel(137, 20));

                // One byte a texel, rows from the bottom up.
                var luminance = textures.CreateTextureFromData(new byte[] { 255, 0, 0, 0, 0, 0, 0, 255 }, 4, 2, OpenTK.Graphics.ES20.PixelFormat.Luminance);
                // Drawn 80x40 at (200, 10), its red channel is read at the four corners. With rows
                // from the bottom, the top row is 0, 0, 0, 255 and the bottom row 255, 0, 0, 0, so
                // top-left, top-right, bottom-left and bottom-right read 0, 255, 255 and 0.
                host.Node.View.AddChild(new ImageDisplayObject(luminance, new Vector2(200, 10), new Vector2(80, 40)));
                host.Frame();
                Assert.Equal(new byte[] { 0, 255, 255, 0 }, new[] { host.Pixel(201, 11), host.Pixel(278, 11), host.Pixel(201, 48), host.Pixel(278, 48) }.Select(rgba => rgba[0]));

                // Any missing resource gives one shared 1x1 fallback texture.
                var missing = textures.LoadFromResource("missing", "assets/test", false);
                Assert.Same(missing, textures.LoadFromResource("also-missing", "assets/test", false));
                Assert.Equal(new SizeF(1, 1), missing.Dimensions);
            }
        }

        [Fact]
        public void ResourcesLiveUntilTheirLastHandleIsReleased()
        {
            using (var host = Start())
            {
                // PushState opens a pool named "level", which the new texture joins. Getting it by
                // identifier takes a second handle, so the first release keeps it and the second
                // removes it, after which FindResource gives null.
                ResourcePool.PushState("level");
                var level = ResourcePool.CurrentPool;
                var texture = host.Commander.TextureManager.CreateTexture(1, 1, Color.Red);
                texture.Identifier = "level-texture";
                Assert.Same(texture, ResourcePool.GetResource<Texture>("level-texture"));
                Assert.Equal(2, texture.Handles);

                ResourcePool.ReleaseResource(texture);
                Assert.Contains(texture, level.ActiveResources);
                ResourcePool.ReleaseResource(texture);
                Assert.DoesNotContain(texture, level.ActiveResources);
                Assert.Null(ResourcePool.FindResource<Texture>("level-texture"));

                // A block holds one resource of its own in the current pool, and Dispose releases
                // it.
                var block = new Block1138DisplayObject(new Vector2(0, 0), new Vector2(1, 1), Color.Red);
                Assert.Single(level.ActiveResources);
                block.Dispose();
                Assert.Empty(level.ActiveResources);
                ResourcePool.PopState();
                Assert.NotSame(level, ResourcePool.CurrentPool);

                // A resource of a lower pool that is released leaves that pool too.
                ResourcePool.PushState("scene");
                // The atlas was loaded by Start in a pool below "scene"; unloading the library
                // releases it, so it can no longer be found while "scene" is current.
                host.Commander.LibraryManager.UnloadLibrary("library.json");
                Assert.Null(ResourcePool.FindResource<Texture>("atlas"));
                ResourcePool.PopState();
            }
        }
    }
}
