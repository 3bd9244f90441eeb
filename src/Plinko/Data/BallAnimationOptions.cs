using System;

namespace SolreTec.Plinko.Data
{
    // One flight of the ball: how long it takes, and its curve's midpoint (x between the ends, y above the start)
    [Serializable]
    public class BallAnimationOptions
    {
        public float Duration;
        public float MidpointX_Normalized;
        public float MidpointY;
    }
}
