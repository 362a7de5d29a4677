using System.Diagnostics;

namespace ScreenLib
{
	public class HPTimer
	{
		private Stopwatch watch = Stopwatch.StartNew();

		/// <summary>
		/// Seconds since the timer was made.
		/// </summary>
		public double CurrentTime
		{
			get { return watch.Elapsed.TotalSeconds; }
		}
	}
}
