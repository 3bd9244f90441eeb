using System;
using System.Collections.Generic;
using System.IO;
using PlinkoDrop;
using SolreTec.Common.Internal.Middleware;
using SolreTec.Common.Tools;
using SolreTec.Common.Tools.Indexing;
using SolreTec.Plinko.Gameplay;
using UnityEngine;
using Xunit;
using static SolreTec.Plinko.Gameplay.PathfinderItem.Directions;

// Unity's stand-in and Model are static state: the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolreTec.Tests
{
    public class PlinkoBallTests : IDisposable
    {
        private static readonly long[] _cupKfs = { 1000, 300, 120, 120, 300, 1000 };
        private readonly List<string> _events = new();
        private Board _board = null!;

        private Board NewBoard(long[] cupKfs, params (int X, int Y)[] x2Nails) => _board = new Board(3, cupKfs, _events.Add, x2Nails);

        private static MwPlinkoBet Bet(long totalKf, long totalWin) => new() { Place = Board.Place, Bet = 150, TotalKf = totalKf, TotalWin = totalWin };

        public void Dispose() => UnityEngine.Object.Destroy(_board.Ball.gameObject);

        private class IndexedChild : MonoBehaviour, IIndexed
        {
            public int Index { get; set; }
        }

        [Fact]
        public void DropDoublesOnX2NailAndEndsInCupWithWin()
        {
            var board = NewBoard(_cupKfs, (1, 1));
            var child = new GameObject().AddComponent<IndexedChild>();
            child.transform.parent = board.Ball.transform;

            Assert.True(board.Drop(Bet(600, 900), board.Path(1, BottomLeft, BottomLeft, BottomLeft)));

            Assert.Equal("9.00", board.BallText.text);
            Assert.Equal(new[] { "GotScore 9.00", "ShowWin 9.00" }, _events);
            Assert.Equal(Board.Place, child.Index);
            var last = Assert.Single(board.LastBets);
            Assert.Equal((150, 600, 900, true), (last.Bet, last.PayKf, last.Profit, last.OnEnd));
        }

        [Fact]
        public void DropLeavesBoardFromEdgeNail()
        {
            var board = NewBoard(new long[] { 1000, 300, 120, 300, 1000 });
            var path = board.Path(2, BottomRight, BottomRight);
            path[^1] = new PathfinderItem { GridPos = path[^1].GridPos, Direction = path[^1].Direction, Type = PathfinderItem.Types.Out, GridObject = path[^1].GridObject };

            Assert.True(board.Drop(Bet(0, 0), path));

            Assert.True(board.Ball.transform.position.y < -40f);
            Assert.True(board.Ball.transform.position.x > board.Cells[(4, 2)].transform.position.x);
            Assert.Empty(_events);
            Assert.True(Assert.Single(board.LastBets).OnEnd);
        }

        [Fact]
        public void DropWithoutWinRaisesNoEventAndFadesTheBall()
        {
            var board = NewBoard(new long[] { 1000, 0, 120, 120, 300, 1000 });
            var alphas = new List<float>();

            Assert.True(board.Drop(Bet(0, 0), board.Path(1, BottomLeft, BottomLeft, BottomLeft), () => alphas.Add(board.BallText.alpha)));

            Assert.Empty(_events);
            Assert.Contains(alphas, alpha => alpha > 0f && alpha < 1f);
            Assert.Equal(0f, alphas[^1]);
        }

        [Fact]
        public void DifferentWinOnBallAndInDataIsLogged()
        {
            var board = NewBoard(_cupKfs, (1, 1));
            var errors = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(errors);
            try
            {
                board.Drop(Bet(300, 450), board.Path(1, BottomLeft, BottomLeft, BottomLeft));
            }
            finally
            {
                Console.SetError(stderr);
            }

            Assert.Contains("Different bet result on animation and in data. Need = 450, on ball = 900", errors.ToString());
        }

        [Fact]
        public void BonusStopsAtLastShineStage()
        {
            var board = NewBoard(_cupKfs, (1, 0), (1, 1), (1, 2));

            board.Drop(Bet(2400, 3600), board.Path(1, BottomLeft, BottomLeft, BottomLeft));

            Assert.Equal("36.00", board.BallText.text);
            Assert.Equal(board.ShineStages.Length - 1, board.Ball.BallCurrentBonus);
            Assert.Equal(board.ShineStages[^1], board.Shine.localScale);
        }

        [Fact]
        public void ScreenRatioChangeReplacesSegmentToMovedCup()
        {
            var board = NewBoard(_cupKfs, (1, 1));
            var cup = board.Cells[(1, 3)].transform;
            var moved = false;

            board.Drop(Bet(600, 900), board.Path(1, BottomLeft, BottomLeft, BottomLeft), () =>
            {
                if (moved || board.Ball.transform.position.y > -2f)
                    return;
                moved = true;
                cup.position += new Vector3(5f, 0f, 0f);
                Model.EventManager.Invoke("OnScreenRatioChanged");
            });

            Assert.True(moved);
            Assert.Equal(cup.position.x, board.Ball.transform.position.x, 0.001f);
        }

        [Fact]
        public void BallBouncesOffSideNail()
        {
            var board = NewBoard(_cupKfs);
            var bounce = board.Cells[(2, 0)].GetLeftSideBouncePos();
            var positions = new List<Vector3>();
            UnityEngine.Random.InitState(0);

            board.Drop(Bet(120, 180), board.Path(1, BottomRight, BottomLeft, BottomLeft), () => positions.Add(board.Ball.transform.position));

            Assert.Contains(positions, p => Math.Abs(p.x - bounce.x) < 0.1f && Math.Abs(p.y - bounce.y) < 0.1f);
        }
    }
}
