/*
 * Extension methods let a space get a worker port through the discovery service: a worker found in
 * the same space is resolved directly, one found elsewhere is connected by address, and a missing
 * worker or missing discovery service raises AlvaliaDiscoveryException. HasDiscoveryService
 * reports whether the registry holds that service.
 */
using Microsoft.Ccr.Core;
using DalviNor.Core;
using DalviNor.Contracts.Service;

namespace DalviNor.Discovery
{
	public static class AlvaliaAppSpaceExtensions
	{
		public static T DiscoverWorker<T>(this IAlvaliaAppSpace space) where T : IPort, new()
		{
			return space.DiscoverWorker<T>(null);
		}

		public static T DiscoverWorker<T>(this IAlvaliaAppSpace space, string workerName) where T : IPort, new()
		{
			var discoverySvc = space.Info.ServiceRegistry.Resolve<IAlvaliaDiscoveryService>();

			if (discoverySvc == null)
				throw new AlvaliaDiscoveryException("Discovery service could not be found.");

			var response = discoverySvc.Resolve<T>(workerName);

			if (response.Result == DiscoveryResult.WorkerNotFound)
				throw new AlvaliaDiscoveryException("Worker with type " + typeof(T) + (workerName != null ? " and Name " + workerName : "") + " could not be found.");

			if (response.Result == DiscoveryResult.WorkerFoundLocal)
				return space.Resolve<T>(workerName);

			// A named worker lives under its space address, so address A and name N give A/N,
			// while an unnamed one uses A alone.
			var workerAddress = workerName != null ? response.WorkerAddress + "/" + workerName : response.WorkerAddress;
			return space.ConnectWorker<T>(workerAddress);
		}

		public static bool HasDiscoveryService(this IAlvaliaAppSpace space)
		{
			return space.Info.ServiceRegistry.Resolve<IAlvaliaDiscoveryService>() != null;
		}
	}
}
