namespace FenriNor.Forms.Validation
{
	/// <summary>
	/// Determines how many levels of controls to check deep for matches of the container.
	/// </summary>
	#region Code Region ValidationDepth Enumeration
	public enum ValidationDepth
	{
		/// <summary>
		/// <p>Specifies that only controls directly contained in the container should be checked.</p>
		/// </summary>
		ContainerOnly,
		/// <summary>
		/// <p>Specifies full depth checking of all controls contained within the container.</p>
		/// </summary>
		All
	}
	#endregion
}
