namespace Millipede.Core
{
	/// <summary>
	/// Defines the interaction service between any settings implementation and the specified
	/// PPT platform we are running on. This service is injected into the User.Settings component
	/// and is used to save/load the persistent state of the game settings.
	/// </summary>
	public interface IUserSettings
	{
		/// <summary>
		/// Removes every stored setting.
		/// </summary>
		void Clear();
		bool GetBool(string key);
		string GetString(string key);
		int GetInt(string key);
		float GetFloat(string key);
		/// <summary>
		/// Use this to tell a missing key apart from a stored default-looking value.
		/// </summary>
		bool Has(string key);
		void Set(string key, bool value);
		void Set(string key, string value);
		void Set(string key, int value);
		void Set(string key, float value);
	}
}
