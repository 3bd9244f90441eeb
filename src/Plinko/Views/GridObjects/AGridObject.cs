using System.Collections.Generic;
using System.Linq;
using SolreTec.Plinko.Gameplay;
using SolreTec.Plinko.Views.Balls;
using SolreTec.Plinko.Views.GridObjects.Cups;
using UnityEngine;
using Random = UnityEngine.Random;

namespace SolreTec.Plinko.Views.GridObjects
{
    // A nail or a cup on the board's triangle lattice, with the points where the ball meets it
    public abstract class AGridObject : MonoBehaviour
    {
        private static readonly (PathfinderItem.Directions Direction, int X, int Y)[] _nearOffsets =
        {
            (PathfinderItem.Directions.Left, -1, 0),
            (PathfinderItem.Directions.Right, 1, 0),
            (PathfinderItem.Directions.TopLeft, -1, -1),
            (PathfinderItem.Directions.TopRight, 0, -1),
            (PathfinderItem.Directions.BottomLeft, 0, 1),
            (PathfinderItem.Directions.BottomRight, 1, 1)
        };

        [SerializeField]
        private float _hitRadius = 0.3f;

        public Vector2Int GridPos { get; set; }
        public Dictionary<PathfinderItem.Directions, PathfinderItem> Near { get; } = new();

        // Fills Near of each object that the board placed, in every direction
        public static void LinkNear(IEnumerable<AGridObject> placed)
        {
            var byPos = placed.ToDictionary(gridObject => (gridObject.GridPos.x, gridObject.GridPos.y));
            foreach (var gridObject in byPos.Values)
            {
                foreach (var (direction, x, y) in _nearOffsets)
                {
                    var pos = new Vector2Int(gridObject.GridPos.x + x, gridObject.GridPos.y + y);
                    byPos.TryGetValue((pos.x, pos.y), out var near);
                    gridObject.Near[direction] = new PathfinderItem
                    {
                        GridPos = pos,
                        Direction = direction,
                        Type = near switch
                        {
                            null => PathfinderItem.Types.Out,
                            GridCup => PathfinderItem.Types.Cup,
                            _ => PathfinderItem.Types.Nail
                        },
                        GridObject = near!
                    };
                }
            }
        }

        public Vector3 GetTopHitPos() => At(0f, _hitRadius);
        public Vector3 GetRandomLeftHitPos() => At(-Random.Range(0.2f, 0.6f) * _hitRadius, _hitRadius);
        public Vector3 GetRandomRightHitPos() => At(Random.Range(0.2f, 0.6f) * _hitRadius, _hitRadius);
        public Vector3 GetLeftSideBouncePos() => At(-_hitRadius, 0f);
        public Vector3 GetRightSideBouncePos() => At(_hitRadius, 0f);

        public virtual void Hit(PlinkoBall ball)
        {
        }

        private Vector3 At(float x, float y) => transform.position + new Vector3(x, y, 0f);
    }
}
