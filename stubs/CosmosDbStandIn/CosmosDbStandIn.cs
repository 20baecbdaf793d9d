/*
 * Stand-in for the Cosmos DB API for MongoDB, not the real service: just enough of MongoDB's wire
 * protocol on 127.0.0.1 for the driver's handshake, listDatabases and CreateDatabase, in memory.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Stubs
{
    public class CosmosDbStandIn
    {
        private const int OpQuery = 2004;
        private readonly TcpListener _listener;

        public CosmosDbStandIn(int port)
        {
            // Listens on loopback in plain TCP with no authentication and keeps databases only in
            // memory, unlike Cosmos DB, which requires TLS and credentials.
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await _listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public ConcurrentDictionary<string, int> Databases { get; } = new();

        private void Serve(TcpClient client)
        {
            using var stream = client.GetStream();
            var reader = new BinaryReader(stream);
            var writer = new BinaryWriter(stream);
            try
            {
                while (true)
                {
                    // After length: requestID, responseTo, opCode; then OP_QUERY: flags, "<db>.$cmd",
                    // skip, limit; OP_MSG: flags, section kind 0.
                    var body = reader.ReadBytes(reader.ReadInt32() - 4);
                    var query = BitConverter.ToInt32(body, 8) == OpQuery;
                    var start = query ? Array.IndexOf(body, (byte)0, 16) + 9 : 17;
                    var command = BsonSerializer.Deserialize<BsonDocument>(new MemoryStream(body, start, body.Length - start));
                    var database = query ? Encoding.UTF8.GetString(body, 16, start - 30) : command["$db"].AsString;
                    var reply = Handle(command, database).ToBson();

                    // OP_REPLY: flags, cursorID, startingFrom, numberReturned; OP_MSG: flags, kind 0.
                    writer.Write(16 + (query ? 20 : 5) + reply.Length);
                    writer.Write(body, 0, 4);
                    writer.Write(body, 0, 4);
                    writer.Write(query ? 1 : 2013);
                    writer.Write(new byte[query ? 16 : 5]);
                    if (query)
                        writer.Write(1);
                    writer.Write(reply);
                }
            }
            catch (IOException)
            {
            }
        }

        private BsonDocument Handle(BsonDocument command, string database)
        {
            var name = command.GetElement(0).Name;
            if (name == "isMaster" || name == "hello")
                return new BsonDocument { { "ismaster", true }, { "helloOk", true }, { "minWireVersion", 0 }, { "maxWireVersion", 17 }, { "ok", 1 } };
            if (name == "getLastError")
                return new BsonDocument("ok", 1);
            // Every database is listed as empty with size 0, whatever it holds.
            if (name == "listDatabases")
                return new BsonDocument("databases", new BsonArray(Databases.Keys.Select(key =>
                    new BsonDocument { { "name", key }, { "sizeOnDisk", 0 }, { "empty", true } }))).Add("ok", 1);
            // Any other command gets error 59 here, where a real server supports far more.
            if (name != "customAction" || command[0] != "CreateDatabase")
                return Error($"Comando não suportado: {name}", 59);

            var maxThroughput = command["autoScaleSettings"]["maxThroughput"].ToInt32();
            if (!Databases.TryAdd(database, maxThroughput))
                return Error($"A base {database} já existe.", 48);
            Console.WriteLine($"Base {database} criada com maxThroughput {maxThroughput}");
            return new BsonDocument("ok", 1);
        }

        private static BsonDocument Error(string message, int code) =>
            new BsonDocument { { "ok", 0 }, { "errmsg", message }, { "code", code } };
    }
}
