using System;
using System.Linq;
using Google.Protobuf;
using Google.Protobuf.Reflection;
using SolreTec.Internal.Proto.StellarWeb;

var request = new PWebModuleRequest
{
    Game = "plinko",
    Bet = 150,
    Place = 1,
    ClientType = PClientType.Web
};
request.BetInfo.Add(new BetInfo { Bet = 150, Targets = { 3, 7 } });

var bytes = request.ToByteArray();
var descriptor = StellarWebMainReflection.Descriptor;
var parsed = descriptor.FindTypeByName<MessageDescriptor>("PWebModuleRequest").Parser.ParseFrom(bytes);

Console.WriteLine($"{bytes.Length} bytes parsed back: {JsonFormatter.Default.Format(parsed)}");
Console.WriteLine($"file {descriptor.Name}, {descriptor.Dependencies.Count} dependencies");
Console.WriteLine($"messages: {string.Join(", ", descriptor.MessageTypes.Select(m => m.Name))}");
