/*
 * Carries the connection string and autoscale throughput read from configuration.
 */
namespace Brirelia.BuildingBlocks.MongoDb
{
    public class MongoDbOptions
    {
        public string ConnectionString { get; set; }
        public int MaxThroughput { get; set; }
    }
}
