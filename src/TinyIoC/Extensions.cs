/*
 * Provides reflection and parameter helpers for the container. SafeGetTypes lists an assembly's
 * types without throwing when some of them can't load. The auto-registration exception builds its
 * message from the registered type and the comma-separated full names of the duplicate
 * implementations. NamedParameterOverloads is a dictionary from names to values, with a shared
 * Default instance that starts empty.
 */
namespace TinyIoC
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Assembly extensions
    /// </summary>
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Safe GetTypes for an assembly - protects against ReflectionTypeLoadException when calling GetTypes()
        /// </summary>
        /// <param name="assembly">Assembly to return Types for</param>
        /// <returns>An enumerable of Types</returns>
        public static Type[] SafeGetTypes(this Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (FileNotFoundException)
            {
                // An assembly whose files or reflection support are missing yields an empty array
                // instead of an exception.
                return new Type[] { };
            }
            catch (NotSupportedException)
            {
                return new Type[] { };
            }
            catch (ReflectionTypeLoadException ex)
            {
                // On a partial load, the exception's Types array holds null for each type that
                // failed, so the nulls are filtered out and the types that loaded are returned.
                return ex.Types.Where(t => t != null).ToArray();
            }
        }
    }

    public class TinyIoCAutoRegistrationException : Exception
    {
        private const string ERROR_TEXT = "Duplicate implementation of type {0} found ({1}).";

        public TinyIoCAutoRegistrationException(Type registerType, IEnumerable<Type> types)
            : base(String.Format(ERROR_TEXT, registerType, GetTypesString(types)))
        {
        }

        public TinyIoCAutoRegistrationException(Type registerType, IEnumerable<Type> types, Exception innerException)
            : base(String.Format(ERROR_TEXT, registerType, GetTypesString(types)), innerException)
        {
        }

        private static string GetTypesString(IEnumerable<Type> types)
        {
            var typeNames = (from type in types
                             select type.FullName).ToArray();

            // Joined with a bare comma, so two types give "A.Foo,B.Foo" with no space.
            return String.Join(",", typeNames);
        }
    }

    public sealed class NamedParameterOverloads : Dictionary<string, object>
    {
        /// <summary>
        /// One instance shared by every caller, so any entries added through Default are seen by
        /// all its users.
        /// </summary>
        private static readonly NamedParameterOverloads _Default = new NamedParameterOverloads();

        public static NamedParameterOverloads Default
        {
            get { return _Default; }
        }

        public NamedParameterOverloads()
            : base()
        {
        }

        public NamedParameterOverloads(IDictionary<string, object> data)
            : base(data)
        {
        }

        public static NamedParameterOverloads FromIDictionary(IDictionary<string, object> data)
        {
            // Returns the same object when it already is a NamedParameterOverloads, and otherwise
            // copies the entries into a new one.
            return data as NamedParameterOverloads ??
                   new NamedParameterOverloads(data);
        }
    }
}
