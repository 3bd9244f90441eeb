// The host's part of a drop, what Unity's scene, the board and the ball's prefab would do: nails over a row of cups,
// the ball with its children and serialized fields, the place's LastBets and win events, and the frames run to the end.
using System;
using System.Collections.Generic;
using System.Reflection;
using SolreTec.Common.Internal.Middleware;
using SolreTec.Common.Tools;
using SolreTec.Plinko.Data;
using SolreTec.Plinko.Gameplay;
using SolreTec.Plinko.Views.Balls;
using SolreTec.Plinko.Views.GridObjects;
using SolreTec.Plinko.Views.GridObjects.Cups;
using TMPro;
using UnityEngine;

namespace PlinkoDrop
{
    public class Board
    {
        public const int Place = 1;
        private const float FRAME_TIME = 1f / 60f;

        public readonly Dictionary<(int X, int Y), AGridObject> Cells = new();
        public readonly List<LastBetStatisticalData> LastBets = new();
        public readonly PlinkoBall Ball;
        public readonly TMP_Text BallText;
        public readonly RectTransform Shine;
        public readonly Vector3[] ShineStages = { new(1f, 1f, 1f), new(1.3f, 1.3f, 1f), new(1.6f, 1.6f, 1f) };
        private readonly Transform _start;

        // Row y holds y + 3 nails; the row under the last one holds a cup for each Kf, from the left
        public Board(int rows, long[] cupKfs, Action<string> report, params (int X, int Y)[] x2Nails)
        {
            for (var y = 0; y < rows; y++)
            {
                for (var x = 0; x < y + 3; x++)
                    Put<GridNail>(x, y).IsX2 = Array.IndexOf(x2Nails, (x, y)) >= 0;
            }
            for (var x = 0; x < cupKfs.Length; x++)
                Put<GridCup>(x, rows).Kf = cupKfs[x];
            AGridObject.LinkNear(Cells.Values);

            _start = new GameObject().transform;
            _start.position = new Vector3(1f, 1.5f, 0f);
            Ball = new GameObject().AddComponent<PlinkoBall>();
            Shine = Child<RectTransform>();
            BallText = Child<TextMeshProUGUI>();
            Set("_ballRotation", Child<RectTransform>());
            Set("_ballShineContainer", Shine);
            Set("_ballShineScaleStages", ShineStages);
            Set("_shineScaleCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
            Set("_ballCurrentBetText", BallText);
            Set("_downAnimationOptions", new[] { new BallAnimationOptions { Duration = 0.3f, MidpointX_Normalized = 0.3f, MidpointY = 0.4f } });
            Set("_sideAnimationOptions", new[] { new BallAnimationOptions { Duration = 0.25f, MidpointX_Normalized = 0.5f, MidpointY = 0.3f } });
            Set("_bounceAnimationOptions", new BallAnimationOptions { Duration = 0.35f, MidpointX_Normalized = 0.5f, MidpointY = 0.2f });
            Set("_startAnimationOptions", new BallAnimationOptions { Duration = 0.2f, MidpointX_Normalized = 0.5f, MidpointY = 0.3f });
            Set("_betTextPosAnim", new AnimationCurve(new Keyframe(0f, 0.6f), new Keyframe(1f, 1.2f)));

            Model.Set(CommonUtils.Field(Place, "LastBets"), LastBets);
            Model.EventManager.Add(CommonUtils.Event(Place, "GotScore"), args => report($"GotScore {GameUtils.FormatValue((long)args[0]!, "", "")}"));
            Model.EventManager.Add(CommonUtils.Event(Place, "ShowWin"), args => report($"ShowWin {GameUtils.FormatValue(((MwPlinkoBet)args[0]!).TotalWin, "", "")}"));
        }

        // The path from the top row's nail at column firstX, one turn at a time
        public PathfinderItem[] Path(int firstX, params PathfinderItem.Directions[] turns)
        {
            var path = new List<PathfinderItem> { new() { GridPos = new Vector2Int(firstX, 0), GridObject = Cells[(firstX, 0)] } };
            foreach (var turn in turns)
                path.Add(path[^1].GridObject.Near[turn]);
            return path.ToArray();
        }

        // Drops the ball and runs frames, calling onFrame after each, until onDropEnd; false if it never came
        public bool Drop(MwPlinkoBet bet, PathfinderItem[] path, Action? onFrame = null)
        {
            var ended = false;
            Engine.RunFrame(FRAME_TIME);
            Ball.BeginDrop(bet, path, _start, Quaternion.Euler(0f, 0f, 0f), 3f, () => ended = true);
            for (var frame = 0; !ended && frame < 3600; frame++)
            {
                Engine.RunFrame(FRAME_TIME);
                onFrame?.Invoke();
            }
            return ended;
        }

        private T Put<T>(int x, int y) where T : AGridObject, new()
        {
            var gridObject = new GameObject().AddComponent<T>();
            gridObject.GridPos = new Vector2Int(x, y);
            gridObject.transform.position = new Vector3(x - y * 0.5f, -y, 0f);
            Cells[(x, y)] = gridObject;
            return gridObject;
        }

        private T Child<T>() where T : Component, new()
        {
            var child = new GameObject().AddComponent<T>();
            child.transform.parent = Ball.transform;
            return child;
        }

        private void Set(string field, object value) =>
            typeof(PlinkoBall).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(Ball, value);
    }
}
