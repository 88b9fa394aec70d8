/*
 * Keeps a table of ports keyed by Guid, so that remote parties can refer to a port by id and have
 * that id resolved back to the port. A registration sits in the strong dictionary, which keeps the
 * port alive, for as long as its lease runs, and each Register or Resolve of it renews the lease.
 * A timer demotes expired leases to the weak dictionary, where only a WeakReference remains, and
 * drops weak entries whose port was garbage collected. A later Register or Resolve of a
 * still-alive weak entry promotes it back under the same Guid. Where both locks are taken,
 * strongPorts is locked before weakPorts, so the nesting order is the same in every method.
 */
namespace DalviNor.Core.Communication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using DalviNor.Contracts.Logging;
    using Microsoft.Ccr.Core;

    internal class RemotePortRegistry : IDisposable {
        private const int DefaultLeaseTimeSeconds = 60;
        /// <summary>
        /// Period of the expiration check in milliseconds, so an expired lease is noticed up to
        /// about 20 seconds late; with the 60 second default, a port idle since time t is demoted
        /// somewhere between t+60 s and t+80 s.
        /// </summary>
        private const int PortRegistryCheckInterval = 20000;
        private readonly Timer portRegistryCheckTimer;

        /// <summary>
        /// Copied into each registration when it is created or promoted, so changing it affects
        /// only later registrations and not leases already running.
        /// </summary>
        public int LeaseTimeSeconds { get; set; }

        /// <summary>
        /// Includes weak entries, even ones whose port may already be collected but not yet swept.
        /// </summary>
        public int Count {
            get {
                return this.strongPorts.Count + this.weakPorts.Count;
            }
        }

        private readonly IAlvaliaLogger log = AlvaliaLoggerFactory.CreateInstance(typeof(RemotePortRegistry));

        private readonly Dictionary<Guid, RemotePortRegistration> strongPorts = new Dictionary<Guid, RemotePortRegistration>();

        private readonly Dictionary<Guid, WeakReference> weakPorts = new Dictionary<Guid, WeakReference>();

        public RemotePortRegistry() {
            this.LeaseTimeSeconds = DefaultLeaseTimeSeconds;
            // Due time and period are both the check interval, so the first sweep runs 20 seconds
            // after construction; the callback runs on a thread-pool thread, which is why the
            // dictionaries are changed under locks.
            this.portRegistryCheckTimer = new Timer(obj => this.CheckPortExpiration(), null, PortRegistryCheckInterval, PortRegistryCheckInterval);
        }

        /// <summary>
        /// Stores lease -1, which the expiration sweep skips, so the port stays strongly held
        /// because nothing in this class removes it. The caller supplies the id; if it is already
        /// taken, the existing registration is kept unchanged and the id is still returned.
        /// </summary>
        public Guid RegisterPermanently(IPort port, Guid id) {
            lock (this.strongPorts) {
                if (!this.strongPorts.ContainsKey(id)) {
                    this.strongPorts.Add(id, new RemotePortRegistration {
                        Port = port,
                        LeaseTimeSeconds = -1,
                        LastActiveDate = DateTime.Now
                    });
                }
            }

            return id;
        }

        /// <summary>
        /// Matches the port by reference with a linear scan: an existing strong entry has its lease
        /// renewed, a live weak entry is promoted back under its old id, and only otherwise is a
        /// new Guid issued with the current LeaseTimeSeconds. Registering the same port twice
        /// therefore yields the same id.
        /// </summary>
        public Guid Register(IPort port) {
            lock (this.strongPorts) {
                Guid? id = this.GetIdFromStrongPorts(port);

                if (id.HasValue) {
                    this.strongPorts[id.Value].LastActiveDate = DateTime.Now;
                    return id.Value;
                }

                lock (this.weakPorts) {
                    id = this.GetIdFromWeakPorts(port);

                    // MoveFromWeakToStrongPorts removes the weak entry even when it returns false,
                    // so a dead entry is discarded before a new Guid is made.
                    if (id.HasValue && this.MoveFromWeakToStrongPorts(id.Value)) {
                        return id.Value;
                    }
                }

                Guid guid = Guid.NewGuid();

                this.strongPorts.Add(guid, new RemotePortRegistration {
                    Port = port,
                    LeaseTimeSeconds = this.LeaseTimeSeconds,
                    LastActiveDate = DateTime.Now
                });

                this.log.Debug("Port registered with Guid: " + guid);

                return guid;
            }
        }

        /// <summary>
        /// Resolving counts as activity: a strong hit renews its lease, a weak hit whose port is
        /// still alive is promoted back to strong, and a weak hit whose port was collected is
        /// removed with a warning. Unknown ids also return null, but without logging.
        /// </summary>
        public IPort Resolve(Guid id) {
            lock (this.strongPorts) {
                if (this.strongPorts.ContainsKey(id)) {
                    this.strongPorts[id].LastActiveDate = DateTime.Now;
                    return this.strongPorts[id].Port;
                } else {
                    lock (this.weakPorts) {
                        if (this.weakPorts.ContainsKey(id)) {
                            IPort port = this.weakPorts[id].Target as IPort;

                            if (port != null && this.MoveFromWeakToStrongPorts(id)) {
                                return port;
                            } else {
                                this.weakPorts.Remove(id);
                                this.log.Warn("Tried to resolve port that has already been garbage collected. ID: " + id);
                                return null;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A collected WeakReference has a null Target, so it never matches a non-null port.
        /// </summary>
        private Guid? GetIdFromWeakPorts(IPort port) {
            foreach (KeyValuePair<Guid, WeakReference> entry in this.weakPorts) {
                if (entry.Value.Target == port) {
                    return entry.Key;
                }
            }

            return null;
        }

        private Guid? GetIdFromStrongPorts(IPort port) {
            foreach (KeyValuePair<Guid, RemotePortRegistration> entry in this.strongPorts) {
                if (entry.Value.Port == port) {
                    return entry.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// The caller must hold both locks, and the id must be in weakPorts or the indexer throws.
        /// The port is read into a local before removal so it stays strongly referenced during the
        /// move; the new entry's lease starts now.
        /// </summary>
        private bool MoveFromWeakToStrongPorts(Guid id) {
            IPort port = this.weakPorts[id].Target as IPort;
            this.weakPorts.Remove(id);

            if (port == null) {
                return false;
            } else {
                this.strongPorts.Add(id, new RemotePortRegistration {
                    Port = port,
                    LeaseTimeSeconds = this.LeaseTimeSeconds,
                    LastActiveDate = DateTime.Now
                });
                return true;
            }
        }

        /// <summary>
        /// Collected weak entries are swept before expired strong ones are demoted, so a port
        /// demoted in this pass stays listed until at least the next sweep, even if it is already
        /// unreachable.
        /// </summary>
        internal void CheckPortExpiration() {
            this.RemoveGarbageCollectedWeakPorts();
            this.MakeExpiredStrongPortsToWeakPorts();
        }

        private void RemoveGarbageCollectedWeakPorts() {
            lock (this.weakPorts) {
                List<Guid> collectedIds = this.weakPorts.Where(p => !p.Value.IsAlive).Select(p => p.Key).ToList();

                foreach (Guid id in collectedIds) {
                    this.weakPorts.Remove(id);
                    this.log.Debug("Automatically unregistered port because it has already been garbage collected: " + id);
                }
            }
        }

        private void MakeExpiredStrongPortsToWeakPorts() {
            DateTime now = DateTime.Now;

            lock (this.strongPorts) {
                // Lease -1 marks permanent entries and is excluded here; the matches are copied to
                // a list first because the dictionary cannot be changed while it is being
                // enumerated.
                List<KeyValuePair<Guid, RemotePortRegistration>> expiredPorts = this.strongPorts.Where(p => p.Value.LeaseTimeSeconds >= 0 && p.Value.ExpirationDate < now).ToList();

                lock (this.weakPorts) {
                    foreach (KeyValuePair<Guid, RemotePortRegistration> expired in expiredPorts) {
                        this.strongPorts.Remove(expired.Key);
                        // From here the registry holds only a weak reference, so the port can be
                        // collected unless something else keeps it alive.
                        this.weakPorts.Add(expired.Key, new WeakReference(expired.Value.Port));
                        this.log.Debug("Registration for port expired: " + expired.Key);
                    }
                }
            }
        }

        public void Dispose() {
            this.portRegistryCheckTimer.Dispose();
        }

        private class RemotePortRegistration {
            public int LeaseTimeSeconds { get; set; }

            public DateTime LastActiveDate { get; set; }

            public IPort Port { get; set; }

            /// <summary>
            /// LastActiveDate plus the lease: last active at 10:00:00 with a 60 second lease gives
            /// 10:01:00. All these times come from local DateTime.Now, so the values compared share
            /// one clock.
            /// </summary>
            public DateTime ExpirationDate {
                get {
                    return this.LastActiveDate.AddSeconds(this.LeaseTimeSeconds);
                }
            }
        }
    }
}
