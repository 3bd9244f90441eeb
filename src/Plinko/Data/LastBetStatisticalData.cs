using System;

namespace SolreTec.Plinko.Data
{
    public class LastBetStatisticalData
    {
        public Guid Guid { get; set; }
        public DateTime Time { get; set; }
        public long Bet { get; set; }
        public bool OnEnd { get; set; }
        public long PayKf { get; set; }
        public long Profit { get; set; }
    }
}
