namespace DalviNor.Core.Communication
{
    internal class RemotePortRegistry : System.IDisposable {
        private const int DefaultLeaseTimeSeconds = 60;
        private const int PortRegistryCheckInterval = 20000;
        private readonly System.Threading.Timer portRegistryCheckTimer;

        public int LeaseTimeSeconds { get; set; }

        public int Count {
            get {
                return this.strongPorts.Count + this.weakPorts.Count;
            }
        }

        private readonly DalviNor.Contracts.Logging.IAlvaliaLogger log = DalviNor.Contracts.Logging.AlvaliaLoggerFactory.CreateInstance(typeof(RemotePortRegistry));

        private readonly System.Collections.Generic.Dictionary<System.Guid, RemotePortRegistry.RemotePortRegistration> strongPorts = new System.Collections.Generic.Dictionary<System.Guid, RemotePortRegistry.RemotePortRegistration>();

        private readonly System.Collections.Generic.Dictionary<System.Guid, System.WeakReference> weakPorts = new System.Collections.Generic.Dictionary<System.Guid, System.WeakReference>();

        public RemotePortRegistry() {
            this.LeaseTimeSeconds = DefaultLeaseTimeSeconds;
            this.portRegistryCheckTimer = new System.Threading.Timer((object obj) => this.CheckPortExpiration(), null, PortRegistryCheckInterval, PortRegistryCheckInterval);
        }

        public System.Guid RegisterPermanently(Microsoft.Ccr.Core.IPort port, System.Guid id) {
            lock (this.strongPorts) {
                if (!this.strongPorts.ContainsKey(id)) {
                    this.strongPorts.Add(id, new RemotePortRegistry.RemotePortRegistration {
                        Port = port,
                        LeaseTimeSeconds = -1,
                        LastActiveDate = System.DateTime.Now
                    });
                }
            }

            return id;
        }

        public System.Guid Register(Microsoft.Ccr.Core.IPort port) {
            lock (this.strongPorts) {
                System.Nullable<System.Guid> nullable = this.GetIdFromStrongPorts(port);

                if (nullable.HasValue) {
                    this.strongPorts[nullable.Value].LastActiveDate = System.DateTime.Now;
                    return nullable.Value;
                }

                lock (this.weakPorts) {
                    nullable = this.GetIdFromWeakPorts(port);

                    if (nullable.HasValue && this.MoveFromWeakToStrongPorts(nullable.Value)) {
                        return nullable.Value;
                    }
                }

                System.Guid guid = System.Guid.NewGuid();

                this.strongPorts.Add(guid, new RemotePortRegistry.RemotePortRegistration {
                    Port = port,
                    LeaseTimeSeconds = this.LeaseTimeSeconds,
                    LastActiveDate = System.DateTime.Now
                });

                this.log.Debug("Port registered with Guid: " + guid);

                return guid;
            }
        }

        public Microsoft.Ccr.Core.IPort Resolve(System.Guid id) {
            lock (this.strongPorts) {
                if (this.strongPorts.ContainsKey(id)) {
                    this.strongPorts[id].LastActiveDate = System.DateTime.Now;
                    return this.strongPorts[id].Port;
                } else {
                    lock (this.weakPorts) {
                        if (this.weakPorts.ContainsKey(id)) {
                            Microsoft.Ccr.Core.IPort port = this.weakPorts[id].Target as Microsoft.Ccr.Core.IPort;

                            if (port != null && this.MoveFromWeakToStrongPorts(id)) {
                                return port;
                            } else {
                                this.weakPorts.Remove(id);
                                this.log.Warn("Tried to resolve port that has already been garbage collected. ID: " + (object)id);
                                return null;
                            }
                        }
                    }
                }
            }

            return null;
        }

        private System.Nullable<System.Guid> GetIdFromWeakPorts(Microsoft.Ccr.Core.IPort port) {
            foreach (System.Collections.Generic.KeyValuePair<System.Guid, System.WeakReference> current in this.weakPorts) {
                if (current.Value.Target == port) {
                    return new System.Nullable<System.Guid>(current.Key);
                }
            }

            return default(System.Nullable<System.Guid>);
        }

        private System.Nullable<System.Guid> GetIdFromStrongPorts(Microsoft.Ccr.Core.IPort port) {
            foreach (System.Collections.Generic.KeyValuePair<System.Guid, RemotePortRegistry.RemotePortRegistration> current in this.strongPorts) {
                if (current.Value.Port == port) {
                    return new System.Nullable<System.Guid>(current.Key);
                }
            }

            return default(System.Nullable<System.Guid>);
        }

        private bool MoveFromWeakToStrongPorts(System.Guid id) {
            Microsoft.Ccr.Core.IPort port = this.weakPorts[id].Target as Microsoft.Ccr.Core.IPort;
            this.weakPorts.Remove(id);

            if (port == null) {
                return false;
            } else {
                this.strongPorts.Add(id, new RemotePortRegistry.RemotePortRegistration {
                    Port = port,
                    LeaseTimeSeconds = this.LeaseTimeSeconds,
                    LastActiveDate = System.DateTime.Now
                });
                return true;
            }
        }

        internal void CheckPortExpiration() {
            this.RemoveGarbageCollectedWeakPorts();
            this.MakeExpiredStrongPortsToWeakPorts();
        }

        private void RemoveGarbageCollectedWeakPorts() {
            lock (this.weakPorts) {
                System.Collections.Generic.List<System.Guid> list = System.Linq.Enumerable.ToList<System.Guid>(System.Linq.Enumerable.Select<System.Collections.Generic.KeyValuePair<System.Guid, System.WeakReference>, System.Guid>(System.Linq.Enumerable.Where<System.Collections.Generic.KeyValuePair<System.Guid, System.WeakReference>>(this.weakPorts, (System.Collections.Generic.KeyValuePair<System.Guid, System.WeakReference> p) => !p.Value.IsAlive), (System.Collections.Generic.KeyValuePair<System.Guid, System.WeakReference> p) => p.Key));

                foreach (System.Guid current in list) {
                    this.weakPorts.Remove(current);
                    this.log.Debug("Automatically unregistered port because it has already been garbage collected: " + (object)current);
                }
            }
        }

        private void MakeExpiredStrongPortsToWeakPorts() {
            System.DateTime now = System.DateTime.Now;

            lock (this.strongPorts) {
                System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<System.Guid, RemotePortRegistry.RemotePortRegistration>> list = System.Linq.Enumerable.ToList<System.Collections.Generic.KeyValuePair<System.Guid, RemotePortRegistry.RemotePortRegistration>>(System.Linq.Enumerable.Where<System.Collections.Generic.KeyValuePair<System.Guid, RemotePortRegistry.RemotePortRegistration>>(this.strongPorts, (System.Collections.Generic.KeyValuePair<System.Guid, RemotePortRegistry.RemotePortRegistration> p) => p.Value.LeaseTimeSeconds >= 0 && p.Value.ExpirationDate < now));

                lock (this.weakPorts) {
                    foreach (System.Collections.Generic.KeyValuePair<System.Guid, RemotePortRegistry.RemotePortRegistration> current in list) {
                        this.strongPorts.Remove(current.Key);
                        this.weakPorts.Add(current.Key, new System.WeakReference(current.Value.Port));
                        this.log.Debug("Registration for port expired: " + (object)current.Key);
                    }
                }
            }
        }

        public void Dispose() {
            this.portRegistryCheckTimer.Dispose();
        }

        private class RemotePortRegistration {
            public int LeaseTimeSeconds { get; set; }

            public System.DateTime LastActiveDate { get; set; }

            public Microsoft.Ccr.Core.IPort Port { get; set; }

            public System.DateTime ExpirationDate {
                get {
                    return this.LastActiveDate.AddSeconds(this.LeaseTimeSeconds);
                }
            }
        }
    }
}
