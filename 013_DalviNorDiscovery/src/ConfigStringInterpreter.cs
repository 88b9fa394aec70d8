/*
 * Turns the disco.isserver and disco.address settings into a discovery service: the server role
 * when isserver is true, a client of the given address when only an address is set, and no service
 * when neither applies.
 */
using System;
using System.Collections.Generic;
using DalviNor.Contracts.Exceptions;
using DalviNor.Contracts.Service;

namespace DalviNor.Discovery
{
	public class ConfigStringInterpreter : AlvaliaConfigStringInterpreterBase
	{
		public const string ConfigIsServer = "disco.isserver";
		public const string ConfigAddress = "disco.address";

		private bool? isServer;
		private string address;

		/// <summary>
		/// Maps each setting key to the handler that records its value; a new dictionary is built
		/// on every read.
		/// </summary>
		public override Dictionary<string, Action<string>> InterpretDefinition
		{
			get
			{
				return new Dictionary<string, Action<string>> {
					{ ConfigIsServer, ProcessIsServer },
					{ ConfigAddress, ProcessAddress }
				};
			}
		}

		private void ProcessAddress(string value)
		{
			address = value;
		}

		private void ProcessIsServer(string value)
		{
			bool isServerValue;
			if (bool.TryParse(value, out isServerValue))
			{
				isServer = isServerValue;
			}
			else
			{
				throw new AlvaliaConfigurationException(ConfigIsServer + " must be either \"true\" or \"false\"!");
			}
		}

		public override IAlvaliaService GetService
		{
			get
			{
				// A true isserver together with an address is rejected; a false isserver with no
				// address yields null, the same as leaving both settings unset.
				if (isServer.HasValue && isServer.Value)
				{
					if (address != null) throw new AlvaliaConfigurationException("Discovery service cannot be server and refer to another address at the same time!");
					return new AlvaliaDiscoveryService();
				}
				if (address != null)
				{
					return new AlvaliaDiscoveryService(address);
				}
				return null;
			}
		}
	}
}
