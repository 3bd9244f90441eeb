using System;
using PlinkoDrop;
using SolreTec.Common.Internal.Middleware;
using static SolreTec.Plinko.Gameplay.PathfinderItem.Directions;

// Three rows of nails, the one at (1, 1) x2, over six cups
var board = new Board(3, new long[] { 1000, 300, 120, 120, 300, 1000 }, Console.WriteLine, (1, 1));

// 1.50 down the left: nail (1, 0), x2 nail (1, 1), nail (1, 2), cup (1, 3) with Kf 3.00; the server's win is 1.50 x 2 x 3 = 9.00
var bet = new MwPlinkoBet { Place = Board.Place, Bet = 150, TotalKf = 600, TotalWin = 900 };
var text = string.Empty;
board.Drop(bet, board.Path(1, BottomLeft, BottomLeft, BottomLeft), () =>
{
    if (board.BallText.text == text)
        return;
    text = board.BallText.text;
    Console.WriteLine($"ball: {text}");
});

var last = board.LastBets[0];
Console.WriteLine($"LastBets: bet {last.Bet}, kf {last.PayKf}, profit {last.Profit}, ended {last.OnEnd}");
