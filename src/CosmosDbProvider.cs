using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Security.Authentication;
using System.Threading.Tasks;

namespace Brirelia.BuildingBlocks.MongoDb
{
    public class CosmosDbProvider
    {
        private readonly MongoDbOptions _options;
        private readonly ILogger<CosmosDbProvider> _logger;

        public CosmosDbProvider(IOptions<MongoDbOptions> options, ILogger<CosmosDbProvider> logger)
        {
            if (options == null || options.Value == null)
                throw new InvalidOperationException("É necessário configurar a conexão com o mongo. Chave: MongoDb");

            _options = options.Value;
            _logger = logger;
        }

        public async Task CreateDatabase(string databaseName, bool isLocal)
        {
            var settings = MongoClientSettings.FromUrl(new MongoUrl(_options.ConnectionString));
            settings.SslSettings = new SslSettings { EnabledSslProtocols = SslProtocols.Tls12 };
            settings.RetryWrites = false;
            var mongoClient = new MongoClient(settings);

            var exists = await ExistsDatabase(databaseName, mongoClient);

            if (exists || isLocal) return;

            try
            {
                var database = mongoClient.GetDatabase(databaseName);

                database.RunCommand<BsonDocument>($"{{customAction: \"CreateDatabase\", autoScaleSettings: {{ maxThroughput: {_options.MaxThroughput} }} }}");
            }
            catch (Exception ex)
            {
                _logger.LogError($"Ocorreu um erro ao criar a base {databaseName}. Erro: {ex.Message}. Stacktrace: {ex.StackTrace}");
                throw;
            }
        }

        private async Task<bool> ExistsDatabase(string databaseName, MongoClient mongoClient)
        {
            using (var cursor = await mongoClient.ListDatabasesAsync())
            {
                while (cursor.MoveNext())
                {
                    foreach (var doc in cursor.Current)
                    {
                        if (doc["name"] == databaseName)
                            return true;
                    }
                }
            }

            return false;
        }
    }
}
