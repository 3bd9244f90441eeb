using SolreTec.Plinko.Views.Balls;

namespace SolreTec.Plinko.Views.GridObjects
{
    public class GridNail : AGridObject
    {
        public bool IsX2 { get; set; }

        // An x2 nail doubles the ball's bet and makes it shine more
        public override void Hit(PlinkoBall ball)
        {
            if (!IsX2)
                return;
            ball.MultBet(2);
            ball.IncreaseBonus();
        }
    }
}
