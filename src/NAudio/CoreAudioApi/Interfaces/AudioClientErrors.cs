namespace NAudio.CoreAudioApi.Interfaces
{
	/// <summary>
	/// Defines errors that may be returned by AudioClient methods
	/// </summary>
	public enum AudioClientErrors
	{
		/// <summary>
		/// Not initialized
		/// </summary>
		NotInitialized = -2004287487,

		/// <summary>
		/// Unsupported format
		/// </summary>
		UnsupportedFormat = -2004287480,
		/// <summary>
		/// Device in use
		/// </summary>
		DeviceInUse = -2004287478,
		/// <summary>
		/// Resources invalidated error
		/// </summary>
		ResourcesInvalidated = -2004287450,
	}
}
