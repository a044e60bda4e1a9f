namespace SeltaNia.Monitoring
{
	/// <summary>
	/// A monitor polls its device on a thread of its own between Start and Stop.
	/// </summary>
	internal abstract class AMonitorBase
	{
		public abstract void Start(int interval);

		public abstract void Stop();

		public abstract void Restart(int interval);
	}
}
