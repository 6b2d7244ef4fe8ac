// Stand-in for the Tower game's protocol (ZalmeNo.Internal.Proto.CubeGames): only the fields that the states read and write.
using System.Collections.Generic;

namespace ZalmeNo.Internal.Proto.CubeGames {
    public class PTowerBet {
        public ulong Id { get; set; }
        public ulong StateId { get; set; }
        public uint PlaceId { get; set; }
        public ulong Win { get; set; }
    }

    public class PTowerTake {
        public PTowerBet Bet { get; set; }
    }

    public class PTowerGameRequest {
        public PTowerTake Take { get; set; }
    }

    public class PTowerGameResponse {
        public PTowerTake Take { get; set; }
    }

    public class PTowerState {
        public ulong Id { get; set; }
        public PTowerBet Bet { get; set; }
    }

    public class PBalance {
        public uint PlaceId { get; set; }
        public ulong Amount { get; set; }
    }

    // The server's answer: the game's part and every place's balance, indexed by place - 1.
    public class PGameResponse {
        public PTowerGameResponse Tower { get; set; }
        public List<PBalance> Balances { get; set; }
    }
}
