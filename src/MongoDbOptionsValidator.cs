/*
 * Checks bound options in order and fails on the first problem: missing object, empty connection
 * string, or throughput under 4000.
 */
using Microsoft.Extensions.Options;

namespace Brirelia.BuildingBlocks.MongoDb
{
    public class MongoDbOptionsValidator : IValidateOptions<MongoDbOptions>
    {
        public ValidateOptionsResult Validate(string name, MongoDbOptions options)
        {
            // Exactly 4000 passes; an empty connection string with throughput 1000 reports only
            // the connection-string message.
            if (options == null)
                return ValidateOptionsResult.Fail("Não existe objeto de configuração.");
            else if (string.IsNullOrEmpty(options.ConnectionString))
                return ValidateOptionsResult.Fail("Deve conter cadeia de conexão.");
            else if (options.MaxThroughput < 4000)
                return ValidateOptionsResult.Fail("Deve conter valor acima de 4000 (mínimo esperado no provedor) de Throughput.");
            else
                return ValidateOptionsResult.Success;
        }
    }
}
