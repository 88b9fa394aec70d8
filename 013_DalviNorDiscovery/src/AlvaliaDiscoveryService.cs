/*
 * Runs discovery as one service per space, in either a server or a client role. A server hosts a
 * DiscoveryWorker that keeps a table of registered spaces and answers each request by checking its
 * own published workers, then asking the other registered spaces in turn. A client connects to the
 * server's worker, registers its own localDiscoveryPort, and answers the server's queries through
 * DiscoverLocally. Initialize must run before Start, and Stop disposes the reconnect timer that
 * Start creates.
 */
using Microsoft.Ccr.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DalviNor.Contracts.Exceptions;
using DalviNor.Contracts.Logging;
using DalviNor.Contracts.Service;
using DalviNor.Core;
using DalviNor.Core.Communication;

namespace DalviNor.Discovery
{
	public enum DiscoveryResult { WorkerFoundRemote, WorkerFoundLocal, WorkerNotFound }

	internal interface IAlvaliaDiscoveryService : IAlvaliaStatefulService
	{
		bool IsServer { get; set; }
		string ServerAddress { get; set; }
		DiscoveryResponse Resolve<T>(string workerName) where T : IPort;
		void Register(string spaceAddress, Port<DiscoveryRequest> discoveryPort);
		void UnRegister(string spaceAddress);
		IEnumerable<ITask> ProcessDiscoveryRequest(DiscoveryRequest request);
	}

	public class AlvaliaDiscoveryService : IAlvaliaDiscoveryService
	{
		/// <summary>
		/// Milliseconds between reconnect attempts, and before the first one, as given to
		/// System.Threading.Timer.
		/// </summary>
		private const int discoveryWorkerCheckTimerInterval = 10000;
		private readonly IAlvaliaLogger log = AlvaliaLoggerFactory.CreateInstance(typeof(AlvaliaDiscoveryService));

		private IAlvaliaAppSpace space = null;
		private PDiscoveryWorker discoveryWorker = null;

		private Timer discoveryWorkerCheckTimer;
		/// <summary>
		/// Maps each registered space address to the port the server posts queries to; registering
		/// an address again replaces its port.
		/// </summary>
		private readonly Dictionary<string, Port<DiscoveryRequest>>
			registeredSpaces = new Dictionary<string, Port<DiscoveryRequest>>();
		private readonly Port<DiscoveryRequest> localDiscoveryPort = new Port<DiscoveryRequest>();

		public AlvaliaDiscoveryService() : this(null) { }

		public AlvaliaDiscoveryService(string serverAddress)
		{
			ServerAddress = serverAddress;
			IsServer = serverAddress == null;
		}

		public bool IsServer { get; set; }
		public string ServerAddress { get; set; }

		public DiscoveryResponse Resolve<T>(string workerName) where T : IPort
		{
			log.Debug("Processing local discovery request for Worker: Type=" + typeof(T) + (workerName != null ? ", Name=" + workerName : ""));

			// A non-null local resolve returns at once, and only otherwise is the server
			// contacted.
			if (space.Resolve<T>(workerName) != null)
				return new DiscoveryResponse { Result = DiscoveryResult.WorkerFoundLocal };

			CheckIfDiscoveryWorkerIsAvailable();

			return PostDiscoveryRequestAndWaitForResult(typeof(T), workerName);
		}

		private void CheckIfDiscoveryWorkerIsAvailable()
		{
			TryConnectToDiscoveryWorker();
			if (discoveryWorker == null)
				throw new AlvaliaDiscoveryException("Discovery Server at " + ServerAddress + " could not be reached!");
		}

		private DiscoveryResponse PostDiscoveryRequestAndWaitForResult(Type workerType, string workerName)
		{
			try
			{
				var discoveryResponsePort = new Port<DiscoveryResponse>();
				discoveryWorker.Send(new DiscoveryRequest
				{
					WorkerType = workerType,
					WorkerName = workerName,
					ResponsePort = discoveryResponsePort
				});

				// Blocks the caller with a limit of 20000 for the reply; any exception while
				// sending or waiting lands in the catch below.
				return discoveryResponsePort.TestSync(20000);
			}
			catch (Exception e)
			{
				// A client's next check connects and registers again, e.g. with a restarted server.
				if (!IsServer)
					discoveryWorker = null;
				throw new AlvaliaDiscoveryException("Discovery Server at " + ServerAddress + " could not be reached!", e);
			}
		}

		public void Register(string spaceAddress, Port<DiscoveryRequest> discoveryPort)
		{
			log.Debug("Space registered at discovery service: " + spaceAddress);
			registeredSpaces[spaceAddress] = discoveryPort;
		}

		public void UnRegister(string spaceAddress)
		{
			log.Debug("Space unregistered from discovery service: " + spaceAddress);
			registeredSpaces.Remove(spaceAddress);
		}

		public IEnumerable<ITask> ProcessDiscoveryRequest(DiscoveryRequest req)
		{
			// Null when the request did not arrive over the network, which the log shows as local;
			// otherwise it names the asking space, which the fan-out below leaves out.
			var remoteAddress = MessageContext.Current.RemoteAddress;

			log.Debug(
				"Received discovery request for Worker: " +
				"Type=" + req.WorkerType +
				", Name=" + req.WorkerName +
				" from " + (remoteAddress ?? "local"));

			// The server's own published workers are checked first and answered with the server's
			// address.
			if (LocalSpaceContainsPublicWorker(req.WorkerType, req.WorkerName))
			{
				req.ResponsePort.Post(
					new DiscoveryResponse
					{
						Result = DiscoveryResult.WorkerFoundRemote,
						WorkerAddress = space.Address
					});
				yield break;
			}

			var responsePort = new PortSet<DiscoveryResponse, Exception>();

			var innerDiscoveryRequest = new DiscoveryRequest { WorkerType = req.WorkerType, WorkerName = req.WorkerName, ResponsePort = responsePort };

			// Under this causality, exceptions raised while handling the inner request go to the
			// error port P1, so the Choice below wakes on failure as well as on a response.
			var causality = new Causality("c", responsePort.P1);
			Dispatcher.AddCausality(causality);

			var workerFound = false;
			// The table is copied with ToList because Register and UnRegister can change it while
			// this iterator waits at a yield; spaces are asked one at a time and the first hit
			// ends the search.
			foreach (var rs in registeredSpaces.Where(r => r.Key != remoteAddress).ToList())
			{
				rs.Value.Post(innerDiscoveryRequest);

				yield return responsePort.Choice();

				// Taking the item from each port leaves null for the one that did not fire.
				var result = (DiscoveryResponse)responsePort.P0;
				var error = (Exception)responsePort.P1;

				if (error != null)
				{
					log.Error("Error reaching space for discovery: " + rs.Key);

					// Only a communication failure drops the space, through the worker's
					// UnRegisterSpace handler; any other error just moves on to the next space.
					if (error is AlvaliaCommunicationException)
						discoveryWorker.Post(new UnRegisterSpace { SpaceAddress = rs.Key });
				}

				if (result != null && result.Result != DiscoveryResult.WorkerNotFound)
				{
					workerFound = true;
					req.ResponsePort.Post(result);
					log.Debug("Discovery request processed: Worker found at " + result.WorkerAddress);
					break;
				}
			}

			// Reached when no other space is registered, or none of them reported the worker.
			if (!workerFound)
			{
				req.ResponsePort.Post(new DiscoveryResponse { Result = DiscoveryResult.WorkerNotFound });
				log.Debug("Discovery request processed: Worker not found");
			}

			Dispatcher.RemoveCausality(causality.Name);
		}

		public void Start()
		{
			// The server runs its worker locally; a client connects and registers, and if that
			// fails the timer retries.
			if (IsServer)
				discoveryWorker = space.RunWorker<PDiscoveryWorker>(new DiscoveryWorker(this));
			else
				TryConnectToDiscoveryWorker();

			space.Receive(localDiscoveryPort, DiscoverLocally);

			discoveryWorkerCheckTimer = new Timer(obj => TryConnectToDiscoveryWorker(), null, discoveryWorkerCheckTimerInterval, discoveryWorkerCheckTimerInterval);
		}

		public int StartPriority
		{
			get { return 99; }
		}

		public void Stop()
		{
			// The timer is disposed first so it cannot reconnect and register again after the
			// unregister below.
			discoveryWorkerCheckTimer.Dispose();

			if (!IsServer && discoveryWorker != null)
			{
				try
				{
					discoveryWorker.Send(new UnRegisterSpace { SpaceAddress = space.Address });
				}
				catch
				{
					// if a discovery server was stopped and a space using discovery should be stopped at the same time, 
					// the Timeout exception is rightfully thrown but not useful at this point, so we ignore it
				}
				discoveryWorker = null;
			}
		}

		public void Initialize(IAlvaliaServiceRegistry serviceRegistry)
		{
			space = serviceRegistry.GetSpaceInstance();

			if (space == null)
				throw new AlvaliaConfigurationException("Could not get the local space instance from the service registry!");
		}

		private void TryConnectToDiscoveryWorker()
		{
			// The timer thread and callers of Resolve can both get here; the lock and the inner
			// null check let only one of them connect.
			lock (this)
			{
				if (discoveryWorker == null)
				{
					try
					{
						discoveryWorker = space.ConnectWorker<PDiscoveryWorker>(ServerAddress);
						// Registration passes this space's own query port so the server can later
						// ask it about its workers.
						discoveryWorker.Post(new RegisterSpace { SpaceAddress = space.Address, DiscoveryPort = localDiscoveryPort });
					}
					catch (Exception e)
					{
						// A failed connect or register leaves the field null, so the next call or
						// timer tick tries again.
						discoveryWorker = null;
						log.Error("Could not connect to discovery worker.", e);
					}
				}
			}
		}

		private void DiscoverLocally(DiscoveryRequest req)
		{
			var found = LocalSpaceContainsPublicWorker(req.WorkerType, req.WorkerName);
			
			// The server passes this response on to the original asker, which connects to the
			// address given.
			req.ResponsePort.Post(new DiscoveryResponse
			{
				Result = found ? DiscoveryResult.WorkerFoundRemote : DiscoveryResult.WorkerNotFound,
				WorkerAddress = found ? space.Address : null
			});

			log.Debug("Received request to discover worker locally: WorkerType=" + req.WorkerType + (req.WorkerName != null ? ", Name=" + req.WorkerName : "") + " -> Found: " + found);
		}

		private bool LocalSpaceContainsPublicWorker(Type workerType, string workerName)
		{
			// A worker matches only if it is published, has exactly the requested contract type
			// and has an equal name, so a null name matches only unnamed workers.
			return space.Info.Workers.Any(w =>
				w.IsPublished &&
				w.ContractType == workerType &&
				w.Name == workerName);
		}
	}
}
