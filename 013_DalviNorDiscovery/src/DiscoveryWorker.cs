/*
 * Defines the three messages exchanged with the discovery server, and the worker that handles them
 * by delegating to a discovery service. Register and unregister messages update the service's
 * space table, and a request is answered through the service's iterator.
 */
using System;
using System.Collections.Generic;
using Microsoft.Ccr.Core;
using DalviNor.Core;

namespace DalviNor.Discovery
{
	public class PDiscoveryWorker : PortSet<RegisterSpace, UnRegisterSpace, DiscoveryRequest> { }

	[Serializable]
	public class DiscoveryRequest
	{
		public Type WorkerType { get; set; }
		public string WorkerName { get; set; }
		public Port<DiscoveryResponse> ResponsePort { get; set; }
	}

	[Serializable]
	public class RegisterSpace
	{
		public string SpaceAddress { get; set; }
		public Port<DiscoveryRequest> DiscoveryPort { get; set; }
	}

	[Serializable]
	public class UnRegisterSpace
	{
		public string SpaceAddress { get; set; }
	}

	class DiscoveryWorker : PDiscoveryWorker
	{
		private readonly IAlvaliaDiscoveryService discoveryService;

		public DiscoveryWorker(IAlvaliaDiscoveryService discoveryService)
		{
			this.discoveryService = discoveryService;
		}

		/// <summary>
		/// Re-yields each task from the service's iterator so the worker's runtime carries out its
		/// waits on other spaces' replies; it is marked concurrent, unlike the exclusive handlers
		/// below that change the space table this iterator reads.
		/// </summary>
		[AlvaliaConcurrent]
		IEnumerator<ITask> ProcessDiscoveryRequest(DiscoveryRequest req)
		{
			foreach (var task in discoveryService.ProcessDiscoveryRequest(req))
				yield return task;
		}

		[AlvaliaExclusive]
		void ProcessRegisterSpace(RegisterSpace msg)
		{
			discoveryService.Register(msg.SpaceAddress, msg.DiscoveryPort);
		}

		[AlvaliaExclusive]
		void ProcessUnRegisterSpace(UnRegisterSpace msg)
		{
			discoveryService.UnRegister(msg.SpaceAddress);
		}
	}
}
