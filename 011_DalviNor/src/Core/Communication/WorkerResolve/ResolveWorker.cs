/*
 * Resolves a worker identifier on a remote node and answers such resolve requests from other
 * nodes. Resolve sends a ResolveRequest carrying this node's responsePort and blocks on a WaitInfo
 * that is registered under the request ID. The remote side's ProcessResolveRequest checks that the
 * worker exists, then authenticates and authorizes the caller, and posts a ResolveResponse back to
 * that port. ProcessResolveResponse matches the reply to its WaitInfo by RequestID and wakes the
 * waiting caller. The responses dictionary is shared by these paths and is always accessed under a
 * lock on itself.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Ccr.Core;
using DalviNor.Contracts;
using DalviNor.Contracts.CcrExtensions;
using DalviNor.Contracts.Logging;
using DalviNor.Contracts.Messaging;
using DalviNor.Contracts.Security;
using DalviNor.Contracts.Worker;
using DalviNor.Contracts.WorkerResolve;

namespace DalviNor.Core.Communication.WorkerResolve
{
    internal class ResolveWorker : ResolveWorkerContract, IDisposable
    {
        /// <summary>
        /// Ties one pending Resolve call to its entry in the shared responses dictionary: it
        /// registers itself on construction and unregisters on Dispose, so a reply is only
        /// delivered while its caller is still waiting.
        /// </summary>
        private class WaitInfo : IDisposable
        {
            private readonly Guid requestId;
            private readonly Dictionary<Guid, WaitInfo> responses;
            public System.Threading.ManualResetEvent Event { get; private set; }
            public ResolveResponse Response { get; set; }

            public WaitInfo(Guid requestId, Dictionary<Guid, WaitInfo> responses)
            {
                this.requestId = requestId;
                this.responses = responses;
                lock (responses)
                {
                    responses.Add(requestId, this);
                }
                Event = new System.Threading.ManualResetEvent(false);
                Response = null;
            }

            public void Dispose()
            {
                lock (responses)
                {
                    responses.Remove(requestId);
                }
            }
        }

        private readonly IAlvaliaWorkerRegistry localWorkers;
        private readonly IAlvaliaSecurityService securityService;
        private readonly Handler<MessageToSend> messageProcessor;
        private readonly DispatcherQueue dpq;
        private readonly CommunicationEvents commEvents;
        private readonly string resolveWorkerIdentifier;
        /// <summary>
        /// Pending Resolve calls keyed by request ID; this object is also the lock for every access
        /// to it.
        /// </summary>
        private readonly Dictionary<Guid, WaitInfo> responses = new Dictionary<Guid, WaitInfo>();
        /// <summary>
        /// Every outgoing request names this port as its reply address, so all responses for this
        /// node come back through it.
        /// </summary>
        private readonly Port<ResolveResponse> responsePort = new Port<ResolveResponse>();
        private readonly IAlvaliaLogger log = null;
        /// <summary>
        /// Milliseconds Resolve waits for a reply before giving up with NoResponse.
        /// </summary>
        private const int WaitTimeout = 10000;

        public ResolveWorker(IAlvaliaWorkerRegistry localWorkers, IAlvaliaSecurityService securityService, Handler<MessageToSend> messageProcessor, DispatcherQueue dpq, CommunicationEvents commEvents)
        {
            this.localWorkers = localWorkers;
            this.securityService = securityService;
            this.messageProcessor = messageProcessor;
            this.dpq = dpq;
            this.commEvents = commEvents;
            log = AlvaliaLoggerFactory.CreateInstance(GetType());

            resolveWorkerIdentifier = localWorkers.GenerateIdentifier(typeof(ResolveWorkerContract), null);
            // Both receivers are persistent, so every request posted to this worker and every
            // response posted to responsePort is handled on dpq, not just the first one.
            Arbiter.Activate(dpq,
                             Arbiter.Receive(true, this, ProcessResolveRequest),
                             Arbiter.Receive(true, responsePort, ProcessResolveResponse));
        }

        private void ProcessResolveRequest(ResolveRequest request)
        {
            Guid sessionId = Guid.Empty;
            AlvaliaWorkerInfo info = null;
            // The address of the requesting side is taken from its reply port; it is used for
            // authentication, authorization, logging and the resolved event.
            var remoteAddress = request.ResponsePort.GetPortInfo().RemoteAddress;
            ResolveStatus status;
            // Status is chosen in order: WorkerNotFound if the identifier is unknown, then
            // NotAuthenticated, then NotAuthorized, and Ok only when all three checks pass.
            if (localWorkers.Exists(request.WorkerIdentifier, true, true))
            {
                info = localWorkers.Resolve(request.WorkerIdentifier, true);
                var authRes = securityService.Authenticate(remoteAddress, request.ClientCredentials);
                if (!authRes.IsAuthenticated)
                {
                    status = ResolveStatus.NotAuthenticated;
                }
                else
                {
                    // The session ID is returned even when authorization then fails, but it stays
                    // Guid.Empty when authentication fails or the worker is missing.
                    sessionId = authRes.SessionID;
                    if (securityService.Authorize(remoteAddress, authRes.SessionID, info.Worker))
                        status = ResolveStatus.Ok;
                    else
                        status = ResolveStatus.NotAuthorized;
                }
            }
            else
            {
                status = ResolveStatus.WorkerNotFound;
            }
            log.Debug("ResolveWorker: ResolveRequest received from " + remoteAddress + " for: " + request.WorkerIdentifier + " --> " + status);
            // Raised for every request, whatever its status, before the reply is posted.
            commEvents.RaiseOnWorkerResolvedEvent(request.WorkerIdentifier, remoteAddress, status);
            // RequestID echoes the caller's ID so its ProcessResolveResponse can find the matching
            // WaitInfo; ProcessorAttributes is null when the worker was not found.
            request.ResponsePort.Post(new ResolveResponse
                                          {
                                              RequestID = request.ID,
                                              Status = status,
                                              SessionID = sessionId,
                                              ProcessorAttributes = info != null ? info.ProcessorAttributes : null
                                          });
        }

        private void ProcessResolveResponse(ResolveResponse response)
        {
            lock (responses)
            {
                Guid id = response.RequestID;
                // Replies whose ID is no longer registered, because the caller timed out or
                // already returned, are dropped.
                if (responses.ContainsKey(id))
                {
                    responses[id].Response = response;
                    responses[id].Event.Set();
                }
            }
        }


        /// <summary>
        /// Blocks the calling thread for up to WaitTimeout and never returns null: it returns the
        /// remote reply, or a response whose only set field is Status, either CommunicationError or
        /// NoResponse.
        /// </summary>
        public ResolveResponse Resolve(string workerAddress, string workerIdentifier, string commServiceName, ICredentials credentials)
        {
            log.Debug("ResolveWorker: Resolving Worker: Address = " + workerAddress + ", Identifier = " + workerIdentifier);
            ResolveRequest request = new ResolveRequest();
            request.WorkerAddress = workerAddress;
            request.WorkerIdentifier = workerIdentifier;
            request.ResponsePort = responsePort;
            request.ID = Guid.NewGuid();
            request.ClientCredentials = securityService.GetClientCredentials(credentials, workerAddress);
            // Registered before the message is sent, so a fast reply always finds its entry.
            var waitInfo = new WaitInfo(request.ID, responses);
            using (waitInfo)
            {
                bool communicationError = false;
                Port<Exception> exceptionPort = new Port<Exception>();
                // Errors from sending arrive on this causality exception port; the handler flags
                // the failure and wakes the waiter at once instead of letting it sit out the full
                // timeout.
                Arbiter.Activate(dpq, Arbiter.Receive(true, exceptionPort, ex =>
                                                                               {
                                                                                   communicationError = true;
                                                                                   waitInfo.Event.Set();
                                                                               }));
                messageProcessor(new MessageToSend(workerAddress, commServiceName,
                    new CausalityContext(new CausalityInfo
                    {
                        Name = "cResolve",
                        ExceptionPort = exceptionPort
                    }),
                    new WorkerMessage(
                        resolveWorkerIdentifier,
                        Guid.Empty,
                        request)));
                // The result of the wait is ignored; the outcome is decided by whether Response
                // was filled in.
                waitInfo.Event.WaitOne(WaitTimeout);
                log.Debug("ResolveWorker: Resolve finished --> " + (waitInfo.Response != null ? waitInfo.Response.Status.ToString() : communicationError ? "communication error!" : "no response!"));
                // Example: if sending fails, communicationError is true and Status is
                // CommunicationError; if nothing arrives within 10000 ms, Status is NoResponse.
                return waitInfo.Response ?? new ResolveResponse { Status = communicationError ? ResolveStatus.CommunicationError : ResolveStatus.NoResponse };
            }
        }

        /// <summary>
        /// Wakes every caller still blocked in Resolve so they return at once, with NoResponse
        /// unless a reply had already arrived.
        /// </summary>
        public void Dispose()
        {
            lock (responses)
            {
                foreach (var waitInfo in responses.Values)
                {
                    waitInfo.Event.Set();
                }
            }
        }
    }
}
