using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

#if __ANDROID__
using Android.Util;
#endif
using Millipede.Core;

namespace RALTAVIO
{
	public class ResourcePool {
		private static readonly Logger logger = new Logger ("RALTAVIO ResourcePool", Logger.Levels.Info);

		// Ordered stack of resource pools, which can be pushed and popped delimiting different resource contexts.
		public static Stack<ResourcePool> ResourcePools = new Stack<ResourcePool>();

		/**
		 * Enables a new stack context of resources. This allows for different chunks of resources to be unloaded
		 * independently of anything that might be sharing the same ResourcePool and adhering, by name, to the same ResourceName.
		 * Perfect for animations and scene management.
		 */
		public ResourcePool () {
			ActiveResources = new List<GLResource> ();
		}

		/// <summary>
		/// Pushes the default pool onto the stack as the base resource context.
		/// </summary>
		public static void Initialise (string defaultPool)
		{
			PushState (defaultPool);
		}

		/// <summary>
		/// Push a new ResourcePool onto the stack. Use to switch resource context the RALTAVIO way.
		/// </summary>
		public static void PushState (string tag)
		{
			ResourcePool pool = new ResourcePool {
				Tag = tag
			};

			ResourcePools.Push (pool);
		}

		/// <summary>
		/// Pops the current context, warning if it still holds resources.
		/// </summary>
		public static void PopState ()
		{
			if (CurrentPool.ActiveResources.Count > 0) {
				logger.W ("$PopState", "Warning: Releasing pool with resident resources");
				CurrentPool.PrintStatistics ();
			}

			ResourcePools.Pop ();
		}

		/**
		 * Finds a resource by name from any currently existing ResourcePool, and if the resource is found, increments the reference handles
		 * to that resource before returning the object to you.
		 * 
		 * We have to go up the ResourcePool stack because sharing resources between linked animation targets is vital to keeping our
		 * memory footprint small. 
		 */
		public static T GetResource<T> (string resourceName) where T : GLResource
		{
			T resource = FindResource<T> (resourceName);
			if (resource != null) {
				resource.Handles++;

				logger.V ("$GetResource", "+++ Resource handle acquired: {0} ({1} total)", resource.Description, resource.Handles);
			}

			return resource;
		}

		/// <summary>
		/// Returns a reference to the named resource, or null if it doesn't exist.
		/// No references will be acquired.
		/// </summary>
		public static T FindResource<T> (string resource) where T : GLResource
		{
			foreach (var pool in ResourcePools) {
				var foundResource = pool.ActiveResources.FirstOrDefault (r => r.Identifier.Equals (resource)) as T;
				if (foundResource != null) {
					return foundResource;
				}
			}
			return default(T);
		}

		/// <summary>
		/// Adds the resource.
		/// </summary>
		/// <param name="resource">Resource.</param>
		public static void AddResource (GLResource resource)
		{
			logger.V ("$AddResource", "+++ Resource loaded: {0} ({1:N0} bytes)", resource.Description, resource.Size);
			CurrentPool.ActiveResources.Add (resource);
		}

		/// <summary>
		/// Releases the resource.
		/// </summary>
		/// <param name="resource">Resource.</param>
		public static void ReleaseResource (GLResource resource)
		{
			if (resource.Handles == 1) {
				logger.V ("$ReleaseResource", "--- Resource released: {0} ({1:N0} bytes)", resource.Description, resource.Size);

				resource.Release ();

				foreach (var pool in ResourcePools)
					pool.ActiveResources.Remove (resource);
			} else {
				resource.Handles--;
				logger.V ("$ReleaseResource", "--- Resource handle released: {0} ({1} remaining)", resource.Description, resource.Handles);
			}
		}

		public static void CloneResource (GLResource resource)
		{
			resource.Handles++;
			logger.V ("$CloneResource", "+++ Resource handle cloned: {0} ({1} remaining)", resource.Description, resource.Handles);
		}

		/// <summary>
		/// Releases the resource. Use this when you know for a fact that you want to fully release a resource
		/// and you don't have a reference handle handy.
		/// </summary>
		/// <param name="resourceName">Resource name.</param>
		public static void ReleaseResource (string resourceName)
		{
			GLResource resource = FindResource<GLResource> (resourceName);

			if (resource == null) {
				logger.E ("$ReleaseResource", "Resource not found to release: {0}", resourceName);
				return;
			}

			logger.V ("$ReleaseResource", "--- Resource released: {0} ({1:N0} bytes)", resource.Description, resource.Size);

			resource.Release ();

			// The resource may sit in a pool below the current one, as FindResource searches them
			// all.
			foreach (var pool in ResourcePools)
				pool.ActiveResources.Remove (resource);
		}

		/// <summary>
		/// Prints the memory usage of all objects in this resource pool.
		/// </summary>
		public void PrintStatistics ()
		{
			logger.V ("#PrintStatistics", "Resource pool {0}\n\t{1} resource(s) loaded\n\t{2:N0} bytes in pool",
				Tag, ActiveResources.Count, ActiveResources.Sum (r => r.Size));

			ActiveResources.Sort ((x, y) => x.Size.CompareTo (y.Size));

			int count = 0;
			foreach (var resource in ActiveResources) {
				int kiloByteSize = resource.Size / 1024;
				int megaByteSize = kiloByteSize / 1024;

				string size = "b ";
				int displaySize = resource.Size;

				if (megaByteSize > 0) {
					size = "mb";
					displaySize = megaByteSize;
				} else {
					if (kiloByteSize > 0) {
						size = "kb";
						displaySize = kiloByteSize;
					}
				}

				logger.V ("#PrintStatistics", "{3}: {1,20:N0} {2} - {0} ", resource.Description, displaySize, size, count++);
			}
		}

		public static ResourcePool CurrentPool {
			get {
				return ResourcePools.Peek ();
			}
		}

		public static Logger.Levels LoggerLevel {
			set {
				logger.Level = value;
			}

			get {
				return logger.Level;
			}
		}

		/// <summary>
		/// The tag is purely for information used when dumping memory value tables.
		/// </summary>
		public string Tag {
			get;
			set;
		}

		/// <summary>
		/// A list of all currently loaded resources for this pool
		/// </summary>
		/// <value>The active resources.</value>
		public List<GLResource> ActiveResources { get; set; }

	}

	/// <summary>
	/// GL Resource base, abstracts reference counting for serialisation.
	/// </summary>
	public abstract class GLResource {
		public int Handles = 1;

		protected GLResource () { }

		/// <summary>
		/// Releases the resource - manual resource managment is restricted to dire measures only!
		/// </summary>
		public virtual void Release ()
		{

		} 

		public string Identifier {
			get;
			set;
		}

		/// <summary>
		/// The approximate size in memory of this resource, in bytes. This is used to drop debugging information
		/// to the log.
		/// </summary>
		/// <value>The size.</value>
		public virtual int Size {
			get;
			set;
		}

		public virtual string Description {
			get ;
			set;
		}
	}

	/// <summary>
	/// Camera texture is a base class for texture captured from a camera. 
	/// </summary>
	public class CameraTexture : Texture {
		public CameraTexture () : base () {}

		public virtual void StartCapture ()
		{
		}

		public virtual void EndCapture ()
		{	
		}
	}
}
