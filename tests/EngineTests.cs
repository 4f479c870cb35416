using System;
using brivalio.engine;
using Xunit;

namespace brivalio.tests
{
	public class EngineTests
	{
		[Fact]
		public void PerftFromStart()
		{
			Engine e=new Engine();
			Assert.Equal(20, e.perft(1));
			Assert.Equal(400, e.perft(2));
			Assert.Equal(8902, e.perft(3));
		}

		[Fact]
		public void PerftWithCastlingEnPassantPromotion()
		{
			Engine e=new Engine();
			e.init("r3k2r/p1ppqpb1/bn2pnp1/3PN3/1p2P3/2N2Q1p/PPPBBPPP/R3K2R w KQkq - 0 1");
			Assert.Equal(48, e.perft(1));
			Assert.Equal(2039, e.perft(2));
			Assert.Equal(97862, e.perft(3));
			e.init("n1n5/PPPk4/8/8/8/8/4Kppp/5N1N b - - 0 1");
			Assert.Equal(24, e.perft(1));
			Assert.Equal(496, e.perft(2));
			Assert.Equal(9483, e.perft(3));
		}
	}
}
