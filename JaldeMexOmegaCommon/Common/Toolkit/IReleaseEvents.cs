namespace JaldeMex.Omega.Common.Toolkit
{
	/// <summary>
	/// A view that unsubscribes from the events it listens to when its tab is left.
	/// </summary>
	public interface IReleaseEvents
	{
		void ReleaseEvents();
	}
}
