// Starts the Cosmos DB stand-in on 127.0.0.1 at the port given (0: a free one) and serves until stopped.
System.Console.WriteLine($"Stand-in do Cosmos DB escutando em 127.0.0.1:{new Stubs.CosmosDbStandIn(int.Parse(args[0])).Port}");
System.Threading.Thread.Sleep(-1);
