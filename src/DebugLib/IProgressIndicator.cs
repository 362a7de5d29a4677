namespace DebugLib
{
	/// <summary>
	/// Reports the progress of a long task; the caller hands one in.
	/// </summary>
	public interface IProgressIndicator
	{
		void Reset(string message);
		void Reset();
		float Percentage { get; set; }
		string TextMessage { get; set; }
	}
}
