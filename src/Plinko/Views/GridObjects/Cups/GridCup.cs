using SolreTec.Plinko.Views.Balls;

namespace SolreTec.Plinko.Views.GridObjects.Cups
{
    public class GridCup : AGridObject
    {
        // The cup's coefficient, in hundredths
        public long Kf { get; set; }

        public override void Hit(PlinkoBall ball) => ball.MultBetOnEnd(Kf);
    }
}
