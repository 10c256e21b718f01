/*
 * Turns a binding object into a name-to-value dictionary. An IDictionary<string, object> is
 * returned as it is, and any other object contributes each public instance property's current
 * value.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Millipede.Core
{
	public static class ObjectUtils
	{
		public static IDictionary<string, object> AsDictionary(object any)
		{
			if (any is IDictionary<string, object>) {
				return (IDictionary<string,object>) any;
			}
			Dictionary<string, object> dict = new Dictionary<string, object> ();
			foreach (PropertyInfo info in 
				any.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)) {

				dict [info.Name] = info.GetValue (any, null);
			}
			return dict;
		}
	}
}
