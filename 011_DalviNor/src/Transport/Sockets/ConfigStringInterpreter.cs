/*
 * Turns the tcp.* keys of a configuration string into a TCP transport service. InterpretDefinition
 * pairs each key with an action that checks its value and stores it in one nullable field,
 * throwing AlvaliaConfigurationException on malformed input. GetService then builds the service
 * from whichever fields were set, so the actions must run before GetService is read.
 */
using System;
using System.Collections.Generic;
using DalviNor.Contracts.Exceptions;
using DalviNor.Contracts.Service;

namespace DalviNor.Transport.Sockets
{
    public class ConfigStringInterpreter : AlvaliaConfigStringInterpreterBase
    {
        public const string ConfigPort = "tcp.port";
        public const string ConfigLifetime = "tcp.lifetime";
        public const string ConfigName = "tcp.name";
        public const string ConfigIsDefault = "tcp.isdefault";
        public const string ConfigAuthKey = "tcp.key";

		private int? _port;
		private TimeSpan? _lifetime;
		private string _name;
        private bool? _isdefault;
        private string _authkey;

        public override Dictionary<string, Action<string>> InterpretDefinition
        {
            get
            {
                // A new dictionary is built on each read; the tcp.key action stores its value as
                // given, without any check.
                return new Dictionary<string, Action<string>>
                           {
                               { ConfigPort, AnalysePort },
                               { ConfigLifetime, AnalyseLifetime },
                               { ConfigName, AnalyseName },
                               { ConfigIsDefault, AnalyseIsDefault },
                               { ConfigAuthKey, x => _authkey = x }
                           };
            }
        }

        public override DalviNor.Contracts.Service.IAlvaliaService GetService
        {
            get
			{
				// Returns null unless port, name, isdefault or lifetime was set; a tcp.key entry
				// alone does not produce a service.
				if (_port != null || _name != null || _isdefault != null || _lifetime != null)
                {
					if (_name != null)
                    {
						// Name and IsDefault go to ServiceConfig rather than to the service object
						// created below.
						ServiceConfig.Name = _name;
                    }
                    if (_isdefault != null)
                    {
                        ServiceConfig.IsDefault = (bool) _isdefault;
                    }
					// Without tcp.port the service is created with its parameterless constructor
					// and keeps that constructor's port.
					AlvaliaTCPTransportService service = _port != null ? new AlvaliaTCPTransportService((int) _port) : new AlvaliaTCPTransportService();
					if (_lifetime != null)
					{
						service.ConnectionLifetime = (TimeSpan) _lifetime;
					}
                    if (_authkey != null) service.SecuritySettings.AuthenticationKey = _authkey;
					return service;
                }
                else return null;
            }
        }


        private void AnalysePort(string portStr)
        {
            int integ;
			if (TryParse(portStr, out integ))
            {
                _port = integ;
            }
            else
			{
				throw new AlvaliaConfigurationException("Port must be a number!");
			}
        }

        private void AnalyseLifetime(string lifetimeStr)
        {
            // Example: "02:30" becomes 2 minutes 30 seconds; "90:00" is accepted and becomes 1
            // hour 30 minutes, since TimeSpan carries over minutes.
            string[] timestr = lifetimeStr.Split(new[] { ':' });
            if (timestr.Length != 2) throw new AlvaliaConfigurationException("Lifetime must be a value in the format \"mm:ss\".");
            int mins;
            int secs;
            if (!TryParse(timestr[0], out mins) || !TryParse(timestr[1], out secs))
                throw new AlvaliaConfigurationException("Lifetime must be a value in the format \"mm:ss\".");
            _lifetime = new TimeSpan(0, mins, secs);
        }

		private bool TryParse(string str, out int number)
		{
			return Int32.TryParse(str, out number);
		}

		private void AnalyseName(string name)
		{
			_name = name;
		}

        private void AnalyseIsDefault(string isDefaultStr)
        {
            bool isDef;
            // Boolean.TryParse accepts "true" or "false" in any letter case, with surrounding
            // whitespace.
            if (Boolean.TryParse(isDefaultStr, out isDef))
            {
                _isdefault = isDef;
            }
            else
            {
                throw new AlvaliaConfigurationException("IsDefault must be either \"true\" or \"false\"!");
            }
        }
    }
}
