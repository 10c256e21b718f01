/*
 * Serialises a display tree into nested JSON for inspection: each child becomes an object with its
 * name and template, and a "children" array is added only for children that have children
 * themselves.
 */
using Newtonsoft.Json.Linq;
using RALTAVIO;

namespace Millipede.Core
{
	public static class DisplayObjectExtensions
	{
		public static JArray DumpChildren(this DisplayObject displayObject)
		{
			var ret = new JArray();
			foreach (var child in displayObject.Children)
			{
				var obj = new JObject();
				obj.Add(new JProperty("name", child.Name));
				obj.Add(new JProperty("template", child.Template));
				if (child.Children.Count > 0)
				{
					obj.Add(new JProperty("children", DumpChildren(child)));
				}

				ret.Add(obj);
			}

			return ret;
		}
	}
}
