/*
 * Registers options bound from configuration, their validator and the provider, and exposes the
 * validated options as a plain singleton whose first resolution logs every validation failure
 * before rethrowing.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Brirelia.BuildingBlocks.MongoDb
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddMongoDb(this IServiceCollection services, IConfiguration configuration)
        {
            services.Configure<MongoDbOptions>(configuration.GetSection("MongoDb"));
            // The provider takes IOptions directly, so it gets validation but not this factory's
            // logging.
            services.AddSingleton<CosmosDbProvider>();
            services.AddSingleton<IValidateOptions<MongoDbOptions>, MongoDbOptionsValidator>()
              .AddSingleton<MongoDbOptions>(container =>
              {
                  var logger = container.GetService<ILogger<MongoDbOptions>>();
                  try
                  {
                      // Reading Value builds the options and runs the registered validator, which
                      // throws OptionsValidationException on failure.
                      return container.GetService<IOptions<MongoDbOptions>>().Value;
                  }
                  catch (OptionsValidationException ex)
                  {
                      foreach (var error in ex.Failures)
                      {
                          logger.LogError($"Configuração incorreta da base desnormalizada. Motivos: {error}");
                      }

                      throw;
                  }
              });

            return services;
        }
    }
}
