namespace GalroRo.Interior.Threading.Specialised
{
	/// <summary>
	/// Generic callback delegate used by the <see cref="TaskCallback"/> class.
	/// </summary>
	/// <remarks>
	/// Typically these delegates are only ever called when inside the scope of the
	/// OnTaskCallbackDone event or the DoWork method.
	/// </remarks>
	public delegate void TaskCallbackDelegate( TaskCallback tskUpdate );
}
