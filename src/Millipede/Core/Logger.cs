/*
 * Console logger with a tag and a numeric level. Each letter method (V, D, I, W, E) has three
 * forms: one-argument calls always print, two-argument calls are filtered by Level, and format
 * calls build the message with string.Format and pass it to the filtered form. Every path ends in
 * InternalOutput, which writes one console line. A shared static instance backs the named static
 * methods.
 */
using System;


namespace Millipede.Core
{
	/// <summary>
	/// Leveled logger. Two-argument calls print only when Level is at or above the call's level.
	/// </summary>
	public class Logger : ILogger
	{
		/// <summary>
		/// The shared instance starts with an empty tag and Level None, so the static methods print
		/// nothing until Instance.Level is raised.
		/// </summary>
		private static readonly Logger instance = new Logger(string.Empty, Logger.Levels.None);
		
		/// <summary>
		/// Filtering compares these numerically: a call prints when its level is no greater than
		/// Level. None (0) suppresses every filtered call and Verbose (5) passes them all.
		/// </summary>
		public enum Levels
		{
			None    = 0,
			Error   = 1,
			Warn    = 2,
			Info    = 3,
			Debug   = 4,
			Verbose = 5,
		}
		
		const string Format = "{0}/ {1} {2}";
		
		public Logger( string tag, Levels level )
		{
			Tag = tag;
			Level = level;
		}
		
        public string Tag
        {
            get; set;
        }

        public Levels Level
        {
            get; set;
        }
		
		/// <summary>
		/// Debug and Error here route through the filtered overloads with an empty suffix, so they
		/// print only at Debug or Error and above.
		/// </summary>
		public void Debug( string format, params object[] args )
		{
			D( string.Empty, string.Format( format, args ) );
		}
		
		public void Error( string format, params object[] args )
		{
			E( string.Empty, string.Format( format, args ) );
		}

		public void V( string message )
		{
			Output( "V", string.Empty, message );
		}
		public void V( string tagSuffix, string message )
		{
			if( Levels.Verbose <= Level ) {
				Output( "V", tagSuffix, message );
			}
		}
		/// <summary>
		/// The message is formatted before the level check, so the formatting cost and any
		/// FormatException occur even when nothing prints.
		/// </summary>
		public void V( string tagSuffix, string format, params object[] args )
		{
			V( tagSuffix, string.Format( format, args ) );
		}
		
		public void D( string message )
		{
			Output( "D", string.Empty, message );
		}
		public void D( string tagSuffix, string message )
		{
			if( Levels.Debug <= Level ) {
				Output( "D", tagSuffix, message );
			}
		}
		public void D( string tagSuffix, string format, params object[] args )
		{
			D( tagSuffix, string.Format( format, args ) );
		}

		public void I( string message )
		{
			Output( "I", string.Empty, message );
		}
		public void I( string tagSuffix, string message )
		{
			if( Levels.Info <= Level ) {
				Output( "I", tagSuffix, message );
			}
		}
		public void I( string tagSuffix, string format, params object[] args )
		{
			I( tagSuffix, string.Format( format, args ) );
		}
		
		public void W( string message )
		{
			Output( "W", string.Empty, message );
		}
		public void W( string tagSuffix, string message )
		{
			if( Levels.Warn <= Level ) {
				Output( "W", tagSuffix, message );
			}
		}
		public void W( string tagSuffix, string format, params object[] args )
		{
			W( tagSuffix, string.Format( format, args ) );
		}
		
		public void E( string message )
		{
			Output( "E", string.Empty, message );
		}
		
		public void E( string tagSuffix, string message )
		{
			if( Levels.Error <= Level ) {
				Output( "E", tagSuffix, message );
			}
		}
		public void E( string tagSuffix, string format, params object[] args )
		{
			E( tagSuffix, string.Format( format, args ) );
		}
		
		void Output( string level, string tagSuffix, string message )
		{
			InternalOutput( level, tagSuffix, message );
		}
		
		void InternalOutput( string level, string tagSuffix, string message )
		{
			// Prints the time, the level letter, Tag joined directly to the suffix, then the
			// message. Tag "Net" with suffix "Io" gives "NetIo"; for the shared instance the
			// printed tag is just the suffix.
			Console.WriteLine( "{3:HH:mm:ss.fff} {0}/ {1} {2}", level, Tag + tagSuffix, message, DateTime.Now );
		}
		
	#region Global Logger

        public static Logger Instance
        {
            get { return instance; }
        }
		
		public static void Verbose( string tag, string message )
		{
			instance.V( tag, message );
		}
		
		public static void Verbose( string tag, string format, params object[] args )
		{
			instance.V( tag, format, args );
		}
		
		public static void Debug( string tag, string message )
		{
			instance.D( tag, message );
		}
		
		public static void Debug( string tag, string format, params object[] args )
		{
			instance.D( tag, format, args );
		}
		
		public static void Info( string tag, string message )
		{
			instance.I( tag, message );
		}
		
		public static void Info( string tag, string format, params object[] args )
		{
			instance.I( tag, format, args );
		}
		
		public static void Warn( string tag, string message )
		{
			instance.W( tag, message );
		}
		
		public static void Warn( string tag, string format, params object[] args )
		{
			instance.W( tag, format, args );
		}
		
		public static void Error( string tag, string message )
		{
			instance.E( tag, message );
		}

        public static void Error(string tag, string format, params object[] args)
		{
			instance.E( tag, format, args );
		}

		/// <summary>
		/// Logs the exception message followed by its stack trace as one error line.
		/// </summary>
		public static void Error( string tag, Exception ex )
		{
			instance.E( tag, string.Format( "{0} {1}", ex.Message, ex.StackTrace ) );
		}
		
	#endregion
	}
}
