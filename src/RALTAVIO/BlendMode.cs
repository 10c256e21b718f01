namespace RALTAVIO
{
	/// <summary>
	/// Specifies the defined blend modes of the engine. Default is the classic blend mode encoded
	/// by Alpha * Source + (1-Alpha) * Target which is described by (SrcAlpha, OneMinusSrcAlpha)
	/// where Source and Target are vectors describing the sources and destination colors. The additive
	/// mode is defined by Source + Target and is described by the openGL BlendFunc(SrcColor, OneMinusSrcColor).
	/// The subtractive mode is defined by Target - Alpha * Source, and is converted to Target + (1-Alpha) * Source
	/// which is described by BlendFunc(SrcAlpha, OpenGL.GLES20.Enums.BlendingFactorDest.OneMinusSrcAlpha)
	/// and (-1) * Source.
	/// </summary>
	public enum BlendMode
	{
		/// <summary>
		/// Numeric values are explicit; Default is the standard alpha blend.
		/// </summary>
		Default = 0,
		Additive = 1,
		Subtractive = 2
	}
}
