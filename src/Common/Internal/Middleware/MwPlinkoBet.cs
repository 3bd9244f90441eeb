namespace SolreTec.Common.Internal.Middleware
{
    // One ball's bet as the server settled it; amounts and coefficients are in hundredths
    public class MwPlinkoBet
    {
        public int Place { get; set; }
        public long Bet { get; set; }
        public long TotalWin { get; set; }
        public long TotalKf { get; set; }
    }
}
