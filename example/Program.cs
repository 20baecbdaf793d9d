// Example caller: command-line configuration, console logging, AddMongoDb, then CreateDatabase.
using Brirelia.BuildingBlocks.MongoDb;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

// Reads settings from command-line arguments, registers console logging and the MongoDb services,
// then asks CosmosDbProvider to create the database named by the Database argument.
var configuration = new ConfigurationBuilder().AddCommandLine(args).Build();
using var provider = new ServiceCollection()
    .AddLogging(builder => builder.AddConsole())
    .AddMongoDb(configuration)
    .BuildServiceProvider();

// Resolving the options first makes bad configuration throw, and be logged as the tests show,
// before any database call.
provider.GetRequiredService<MongoDbOptions>();
// GetValue<bool> gives false when IsLocal is not passed.
await provider.GetRequiredService<CosmosDbProvider>().CreateDatabase(configuration["Database"], configuration.GetValue<bool>("IsLocal"));
