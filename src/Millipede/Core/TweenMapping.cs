/*
 * Links one numeric property of a target to an end value read from a same-named property of
 * another object, capturing start and end once at construction.
 */
using System;
using System.Reflection;

namespace Millipede.Core
{
	public class TweenMapping
	{
		private float start;
		private float end;
		private float delta;
		private PropertyInfo destinationProperty;

		public TweenMapping (object target, object properties, string propertyName) 
		{
			destinationProperty = target.GetType ().GetProperty (propertyName);
			var originProperty = properties.GetType ().GetProperty (propertyName);

			start = Convert.ToSingle (destinationProperty.GetValue(target));
			end = Convert.ToSingle (originProperty.GetValue (properties));
			delta = end - start;
		}

		/// <summary>
		/// Interpolates linearly, so t outside 0..1 extrapolates. Start 10, end 20 and t 0.5 set
		/// 15, converted to the property's type.
		/// </summary>
		public void Update (object target, float t)
		{
			float value = start + delta * t;
			destinationProperty.SetValue (target, Convert.ChangeType (value, destinationProperty.PropertyType));
		}
	}
}
