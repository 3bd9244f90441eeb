/*
 * Verifies that the StellarWeb descriptor maps its 21 messages to CLR types in the same namespace,
 * then round-trips a request through the descriptor's parser.
 */
using Google.Protobuf;
using SolreTec.Internal.Proto.StellarWeb;
using Xunit;

namespace SolreTec.Tests
{
    public class StellarWebTests
    {
        [Fact]
        public void DescriptorBindsGeneratedMessagesAndParsesThem()
        {
            var descriptor = StellarWebMainReflection.Descriptor;
            Assert.Equal(21, descriptor.MessageTypes.Count);
            Assert.Same(descriptor.MessageTypes[1], PWebModuleRequest.Descriptor);
            Assert.All(descriptor.MessageTypes, m => Assert.Equal("SolreTec.Internal.Proto.StellarWeb." + m.Name, m.ClrType.FullName));

            var request = new PWebModuleRequest { Game = "plinko", Bet = 150, Place = 2, ClientType = PClientType.Mobile };
            request.BetInfo.Add(new BetInfo { Bet = 150, Targets = { 3, 7 } });
            // Parsing through the descriptor's parser, not PWebModuleRequest.Parser, exercises the
            // reflection binding checked above.
            var parsed = descriptor.MessageTypes[1].Parser.ParseFrom(request.ToByteArray());

            // Equality here is protobuf value equality, so the repeated BetInfo and Targets fields
            // must match too.
            Assert.Equal(request, parsed);
        }
    }
}
