using DalviNor.Core.Configuration;
using DalviNor.Contracts.Service;

namespace DalviNor.Core
{
    /// <summary>
    /// This class is used for the fluent configuration of an AlvaliaService. Besides
    /// the methods defined by the <see cref="IAlvaliaServiceFluentConfiguration"/>
    /// interface it also enables to specify further services and the CCR dispatcher to be used. 
    /// You can implicetly cast an instance of this class to an instance of
    /// <see cref="AlvaliaAppSpace"/>. With the cast, an AlvaliaAppSpace instance with the
    /// specified configuration is returned.
    /// </summary>
    public class AlvaliaFluentServiceConfig<T> : IAlvaliaFluentConfiguration
        ,IAlvaliaServiceFluentConfiguration<T, AlvaliaFluentServiceConfig<T>>
        where T : IAlvaliaService
    {
        private readonly AlvaliaServiceConfig config;
        private readonly AlvaliaFluentAppSpaceConfig baseConfig;

        internal AlvaliaFluentServiceConfig(AlvaliaFluentAppSpaceConfig baseConfig, AlvaliaServiceConfig config)
        {
            this.baseConfig = baseConfig;
            this.config = config;
        }

        public T Service { get { return (T)(object)config.ConfiguredService; } }
        public AlvaliaServiceConfig ServiceConfig { get { return config; } }
        public AlvaliaFluentServiceConfig<T> FluentConfig { get { return this; } }
        
        public AlvaliaFluentServiceConfig<T> WithName(string name)
        {
            config.Name = name;
            return this;
        }

        public AlvaliaFluentServiceConfig<T> AsDefault()
        {
            config.IsDefault = true;
            return this;
        }

        public AlvaliaAppSpace Create()
        {
            return baseConfig.Create();
        }

        public AlvaliaFluentAppSpaceConfig UsingCcrDispatcher(Microsoft.Ccr.Core.Dispatcher ccrDispatcher)
        {
            return baseConfig.UsingCcrDispatcher(ccrDispatcher);
        }

        public AlvaliaFluentServiceConfig<TS> UsingService<TS>(TS service) where TS : IAlvaliaService
        {
            return baseConfig.UsingService(service);
        }

        public AlvaliaFluentServiceConfig<TS> UsingService<TS>() where TS : IAlvaliaService, new()
        {
            return baseConfig.UsingService(new TS());
        }

        public static implicit operator AlvaliaAppSpace(AlvaliaFluentServiceConfig<T> config)
        {
            return config.Create();
        }
    }
}
