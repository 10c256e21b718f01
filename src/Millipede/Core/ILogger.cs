/*
 * Logging contract with a settable tag and level, formatted Debug and Error calls, and five
 * families of single-letter methods.
 */
using System.IO.IsolatedStorage;

namespace Millipede.Core
{
	public interface ILogger
	{
		string Tag { get; set; }

		void Debug(string format, params object[] args);

		void Error(string format, params object[] args);

		Logger.Levels Level { get; set; }

		/// <summary>
		/// Each single-letter family has the same three overloads: a bare message, a message under
		/// a tag suffix, and a format string with arguments under a tag suffix.
		/// </summary>
		void V(string message);
		void V(string tagSuffix, string message);
		void V(string tagSuffix, string format, params object[] args);

		void D(string message);
		void D(string tagSuffix, string message);
		void D(string tagSuffix, string format, params object[] args);

		void I(string message);
		void I(string tagSuffix, string message);
		void I(string tagSuffix, string format, params object[] args);

		void W(string message);
		void W(string tagSuffix, string message);
		void W(string tagSuffix, string format, params object[] args);

		void E(string message);
		void E(string tagSuffix, string message);
		void E(string tagSuffix, string format, params object[] args);
	}	
}
