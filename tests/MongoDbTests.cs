/*
 * The library's jobs through AddMongoDb, as a caller joins it; CreateDatabase against the stand-in.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Testing;
using Microsoft.Extensions.Options;
using Stubs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace Brirelia.BuildingBlocks.MongoDb.Tests
{
    public class MongoDbTests
    {
        /// <summary>
        /// Binds both values under the MongoDb section, so each test builds its own provider and
        /// its own fake log collector.
        /// </summary>
        private static ServiceProvider Build(string connectionString, string maxThroughput) =>
            new ServiceCollection()
                .AddFakeLogging()
                .AddMongoDb(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
                {
                    ["MongoDb:ConnectionString"] = connectionString,
                    ["MongoDb:MaxThroughput"] = maxThroughput
                }).Build())
                .BuildServiceProvider();

        [Fact]
        public void ResolvesBoundOptions()
        {
            // The string "4000" must bind to the integer MaxThroughput, and 4000 itself has to
            // pass validation.
            var options = Build("mongodb://localhost", "4000").GetRequiredService<MongoDbOptions>();

            Assert.Equal("mongodb://localhost", options.ConnectionString);
            Assert.Equal(4000, options.MaxThroughput);
        }

        [Fact]
        public void LogsAndRethrowsBadConfiguration()
        {
            var provider = Build("", "4000");

            // Validation runs when the options are resolved, not when the provider is built.
            Assert.Throws<OptionsValidationException>(() => provider.GetRequiredService<MongoDbOptions>());
            // LatestRecord is the last entry, so the error must be logged before the exception
            // leaves, with the failure reason after "Motivos:".
            Assert.Equal("Configuração incorreta da base desnormalizada. Motivos: Deve conter cadeia de conexão.", provider.GetFakeLogCollector().LatestRecord.Message);
        }

        [Theory]
        [InlineData(false, "", 0, "Não existe objeto de configuração.")]
        [InlineData(true, "", 1000, "Deve conter cadeia de conexão.")]
        [InlineData(true, "c", 3999, "Deve conter valor acima de 4000 (mínimo esperado no provedor) de Throughput.")]
        public void ValidatorFailsOnFirstProblem(bool hasOptions, string connectionString, int maxThroughput, string failure)
        {
            var options = new MongoDbOptions { ConnectionString = connectionString, MaxThroughput = maxThroughput };

            // Row two breaks two rules, an empty connection string and a throughput of 1000, yet
            // exactly one failure is expected, so checks stop at the first problem. The null first
            // argument is the options name.
            Assert.Equal(new[] { failure }, new MongoDbOptionsValidator().Validate(null, hasOptions ? options : null).Failures);
        }

        [Fact]
        public async Task CreatesDatabaseOnceUnlessLocalAndLogsFailure()
        {
            // Port 0 lets the system pick a free port, read back through Port for the connection
            // string.
            var standIn = new CosmosDbStandIn(0);
            var provider = Build($"mongodb://127.0.0.1:{standIn.Port}", "5000");
            var cosmosDb = provider.GetRequiredService<CosmosDbProvider>();

            await cosmosDb.CreateDatabase("orders", false);
            await cosmosDb.CreateDatabase("orders", false);
            await cosmosDb.CreateDatabase("local", true);
            // A name with a dot must fail with ArgumentException, and the last log entry must name
            // it.
            await Assert.ThrowsAsync<ArgumentException>(() => cosmosDb.CreateDatabase("bad.name", false));

            // The single entry proves one creation for "orders", carrying the configured 5000 as
            // maxThroughput.
            Assert.Equal(KeyValuePair.Create("orders", 5000), Assert.Single(standIn.Databases));
            Assert.StartsWith("Ocorreu um erro ao criar a base bad.name.", provider.GetFakeLogCollector().LatestRecord.Message);
        }
    }
}
