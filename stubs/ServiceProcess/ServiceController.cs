// Stand-in for the members of System.ServiceProcess.ServiceController that ChangeHttpsCertificate
// calls (Mono's GetServices throws NotImplementedException). This machine has no Windows services:
// GetServices lists none, so no controller is ever made and the tool reports its failed restart.
namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		StopPending = 3,
		Running = 4
	}

	public class ServiceController
	{
		private ServiceController()
		{
		}

		public static ServiceController[] GetServices() => new ServiceController[0];

		public string ServiceName { get; }

		public bool CanStop => throw NotFound();

		public ServiceControllerStatus Status => throw NotFound();

		public void Stop() => throw NotFound();

		public void Start() => throw NotFound();

		public void WaitForStatus(ServiceControllerStatus i_desiredStatus) => throw NotFound();

		private Exception NotFound() => new InvalidOperationException($"Service {ServiceName} was not found on computer '.'.");
	}
}
