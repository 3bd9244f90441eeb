using SolreTec.Plinko.Views.GridObjects;
using UnityEngine;

namespace SolreTec.Plinko.Gameplay
{
    // One place on the ball's path: GridPos is (column, row from the top), Direction the way taken from the item before.
    // A path ends in a cup, or with Type Out on the edge nail the ball leaves the board from; an item off the board is Out with no object.
    public class PathfinderItem
    {
        public enum Directions
        {
            Left,
            TopLeft,
            TopRight,
            Right,
            BottomRight,
            BottomLeft
        }

        public enum Types
        {
            Nail,
            Cup,
            Out
        }

        public Vector2Int GridPos { get; set; }
        public Directions Direction { get; set; }
        public Types Type { get; set; }
        public AGridObject GridObject { get; set; } = null!;

        public bool IsBottomRight => Direction == Directions.BottomRight;
        public bool IsBottomLeft => Direction == Directions.BottomLeft;
        public bool IsLeftOrDown => Direction is Directions.Left or Directions.BottomLeft or Directions.BottomRight;
        public bool IsRightOrDown => Direction is Directions.Right or Directions.BottomRight or Directions.BottomLeft;
    }
}
