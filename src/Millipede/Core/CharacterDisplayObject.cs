/*
 * Wraps an animated display object so that each time its own frame contents are updated, every
 * nested animated descendant whose template clip has a label equal to CharacterFrame is sent to
 * that label. The factory copies name, transform, alpha and template fields from an existing
 * animated object, assigns CharacterFrame, and then calls GotoAndStop(1).
 */
using RALTAVIO;

namespace Millipede.Core
{
	public class CharacterDisplayObject : AnimatedDisplayObject
	{
		public CharacterDisplayObject()
		{
		}

		public string CharacterFrame
		{
			get;
			set;
		}

		/// <summary>
		/// The label walk runs only when the base update returns true; otherwise children are left
		/// untouched and false is passed up.
		/// </summary>
		protected override bool UpdateFrameContents()
		{
			if (base.UpdateFrameContents())
			{
				this.UpdateLeafFrame(this, this.CharacterFrame);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Depth-first walk: each animated child with the label is sent to it, and every child is
		/// recursed into regardless, so labelled clips under plain containers are still reached; a
		/// null label still walks the whole tree without calling GotoAndStop.
		/// </summary>
		protected void UpdateLeafFrame(DisplayObject animatedDisplayObject, string label)
		{
			foreach (var child in animatedDisplayObject.Children)
			{
				if (child is AnimatedDisplayObject)
				{
					var subAnimatedDisplayObject = child as AnimatedDisplayObject;
					if (label != null && subAnimatedDisplayObject.TemplateClip.Labels.ContainsKey(label))
					{
						subAnimatedDisplayObject.GotoAndStop(label);
					}
				}

				this.UpdateLeafFrame(child, label);
			}
		}

		public static CharacterDisplayObject FromAnimatedDisplayObject(AnimatedDisplayObject animatedDisplayObject, string characterFrame = null)
		{
			var ret = new CharacterDisplayObject
			{
				Name = animatedDisplayObject.Name,
				LocalTransform = animatedDisplayObject.LocalTransform,
				Position = animatedDisplayObject.Position,
				Scale = animatedDisplayObject.Scale,
				Rotation = animatedDisplayObject.Rotation,
				Alpha = animatedDisplayObject.Alpha,
				Template = animatedDisplayObject.Template,
				TemplateClip = animatedDisplayObject.TemplateClip,
			};

			ret.CharacterFrame = characterFrame ?? ret.CharacterFrame;

			// Frame 1 is selected only after CharacterFrame is assigned, so any frame update this
			// call triggers already sees the chosen label.
			ret.GotoAndStop(1);

			return ret;
		}
	}
}
