/*
 * Extension methods for fluent configuration of the TCP transport service. Each one sets a single
 * property on config.Service and returns config.FluentConfig, so the calls can be chained in any
 * order.
 */
using System;
using DalviNor.Contracts.Service;
using DalviNor.Transport.Sockets.Auth.Contract;

namespace DalviNor.Transport.Sockets
{
	public static class FluentConfigExtensions
	{
		public static T OnPort<T>(this IAlvaliaServiceFluentConfiguration<AlvaliaTCPTransportService, T> config, int port)
		{
			config.Service.Port = port;
			return config.FluentConfig;
		}

		public static T OnRandomPort<T>(this IAlvaliaServiceFluentConfiguration<AlvaliaTCPTransportService, T> config)
		{
			// Port 0 stands for the random port; when a standard socket binds to port 0, the
			// system picks a free one.
			config.Service.Port = 0;
			return config.FluentConfig;
		}

		public static T WithConnectionLifetime<T>(this IAlvaliaServiceFluentConfiguration<AlvaliaTCPTransportService, T> config, TimeSpan lifetime)
		{
			config.Service.ConnectionLifetime = lifetime;
			return config.FluentConfig;
		}

        public static T WithAuthenticationKey<T>(this IAlvaliaServiceFluentConfiguration<AlvaliaTCPTransportService, T> config, String authenticationKey)
        {
            config.Service.SecuritySettings.AuthenticationKey = authenticationKey;
            return config.FluentConfig;
        }
	}
}
