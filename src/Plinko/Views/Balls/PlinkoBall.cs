/*
 * Animates one bet's ball along a precomputed grid path and keeps its bet display, bonus shine and
 * last-bets statistics in step with that flight. BeginDrop records a statistics entry, then queues
 * every flight segment on the shared Path in order: the entry arc, one arc or two-part bounce per
 * path step, and a final cup hit or off-board fall. Each segment is a start action that fixes
 * Bezier control points, a linear easing that moves the ball, and an end action that hands its end
 * point to the next segment. The fields _currentSegmentMovement and _getLastStartPos let a
 * screen-ratio change recompute control points mid-flight. The drop ends in OnBallDropEnd, which
 * updates statistics and raises score events, and then the caller's callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SolreTec.Common.Internal.Middleware;
using SolreTec.Common.Tools;
using SolreTec.Common.Tools.Indexing;
using SolreTec.Plinko.Data;
using SolreTec.Plinko.Gameplay;
using SolreTec.Plinko.Views.GridObjects;
using SolreTec.Plinko.Views.GridObjects.Cups;
using org.RvnTools.Core.Path;
using org.RvnTools.Core.Utils;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;


namespace SolreTec.Plinko.Views.Balls
{
    /// <summary>
    /// Indexed view for one ball, reused across drops; BeginDrop must be called before any Queue or
    /// Add method because they all read _ballPath.
    /// </summary>
    public class PlinkoBall : AIndexedBinder
    {
        [SerializeField]
        private Transform _ballRotation = null!;
        [SerializeField, Space]
        private RectTransform _ballShineContainer = null!;
        /// <summary>
        /// Shine scales indexed by BallCurrentBonus; stage 0 is the reset scale, so the array needs
        /// at least one entry.
        /// </summary>
        [SerializeField]
        private Vector3[] _ballShineScaleStages = null!;
        [SerializeField]
        private AnimationCurve _shineScaleCurve = null!;

        [SerializeField, Space]
        private TMP_Text _ballCurrentBetText = null!;
        
        [Header("Animation options"), SerializeField]
        private float _minRotation = 3f;
        [SerializeField]
        private float _maxRotation = 6f;
        [SerializeField]
        private BallAnimationOptions[] _downAnimationOptions = null!;
        [SerializeField]
        private BallAnimationOptions[] _sideAnimationOptions = null!;
        [SerializeField]
        private BallAnimationOptions _bounceAnimationOptions = null!;
        [SerializeField]
        private BallAnimationOptions _startAnimationOptions = null!;
        [Header("End ball animation options"), SerializeField]
        private AnimationCurve _betTextPosAnim = null!;

        [SerializeField]
        private float _shineScaleTime = 0.5f;
        
        /// <summary>
        /// Set by BeginDrop; OnBallDropEnd tolerates null, but the statistics methods and
        /// QueueOnBallEnd assume it is set.
        /// </summary>
        [Header("Debug")]
        private MwPlinkoBet? _betData;
        private PathfinderItem[] _ballPath = null!;
        public MwPlinkoBet BetData => _betData;
        /// <summary>
        /// Index into _ballShineScaleStages, kept between 0 and the last stage by IncreaseBonus.
        /// </summary>
        public int BallCurrentBonus { get; private set; } = 0;
        private DateTime _startDropTime;
        /// <summary>
        /// Identifies this drop's row in the LastBets list, since several balls may share one list.
        /// </summary>
        private Guid _ballDropGuid;
        /// <summary>
        /// Degrees scale for UpdateRotation; zero stops the spin entirely.
        /// </summary>
        private float _rotationSpeed = 0f;
        /// <summary>
        /// Running displayed amount, changed by SetBet and the Mult methods and compared against
        /// the bet's TotalWin when the drop ends.
        /// </summary>
        private long _ballCurrentBet;

        private const float ADD_WIN_TIME = 0.6f;
        private const float ADD_WIN_DELAY = 0.25f;
        private const float END_BALL_ANIM_TIME = 0.15f;


        private bool _indexedInited = false;

        /// <summary>
        /// Easing progress of the running segment, replayed after a layout change so the ball keeps
        /// its place on the recomputed curve.
        /// </summary>
        private float _currentSegmentT;
        /// <summary>
        /// Set only while a segment runs; recomputes that segment's control points from current
        /// object positions.
        /// </summary>
        private Action<float>? _currentSegmentMovement;
        /// <summary>
        /// Recomputes where the previous segment ended, so a rebuilt start point follows moved grid
        /// objects instead of a stale world position.
        /// </summary>
        private Func<Vector3>? _getLastStartPos;
        /// <summary>
        /// Bezier control points shared by whichever segment runs; each segment's start action
        /// overwrites them, so segments must not overlap on the Path.
        /// </summary>
        private Vector3 _startPos;
        private Vector3 _midPoint;
        private Vector3 _endPos;

        /// <summary>
        /// Child IIndexed components that receive this ball's Index, gathered once on first Bind.
        /// </summary>
        private List<IIndexed> _indexedList = new();

        public PlinkoBall()
        {
            // Registers UpdateRotation with the base update list for the lifetime of the object.
            AddUpdate(UpdateRotation);
        }

        private void TryInitIndexed()
        {
            if (_indexedInited) return;
            // The true argument includes inactive children; the result also holds this component,
            // which the next line removes so Bind does not set its own Index again.
            GetComponentsInChildren(true, _indexedList);
            _indexedList.Remove(this);
            _indexedInited = true;
        }

        protected override void Bind()
        {
            base.Bind();
            TryInitIndexed();
            // Pushes the ball's Index to every child so their bindings target the same place as
            // the ball.
            foreach (var indexed in _indexedList)
                indexed.Index = Index;
        }

        protected override void BindOnStart()
        {
            base.BindOnStart();
            // Subscribes by name so a layout change can reposition a ball that is mid-flight.
            AutoBind("OnScreenRatioChanged", OnScreenRatioChanged);
        }

        private void OnScreenRatioChanged()
        {
            // Inactive balls have no flight to fix, and an inactive object cannot run a coroutine.
            if (!gameObject.activeSelf) return;

            StartCoroutine(CheckSizeCoroutine());
        }

        private IEnumerator CheckSizeCoroutine()
        {
            // Waits one frame so positions are read after the frame in which the ratio changed,
            // then replays the current progress on rebuilt control points.
            yield return null;
            _currentSegmentMovement?.Invoke(_currentSegmentT);
        }

        public void BeginDrop(MwPlinkoBet bet, PathfinderItem[] ballFlyPath, Transform startPosTransform,
            Quaternion startRot, float startRotationSpeed, Action onDropEnd)
        {
            _betData = bet;
            _ballPath = ballFlyPath;

            _startDropTime = DateTime.Now;
            _ballDropGuid = Guid.NewGuid();
            AddNewBetToStatisticOnStart();

            // Setting Index here runs Bind, so child views switch to the bet's place before the
            // drop starts.
            Index = bet.Place;
            SetBet(bet.Bet);
            ResetBonus();
            
            transform.SetPositionAndRotation(startPosTransform.position, startRot);
            _rotationSpeed = startRotationSpeed;
            
            // Drops any segments still queued from a previous drop of this reused ball before new
            // ones are added.
            Path.StopPath();
            // Progress 0 restores full scale and text alpha that the end animation of a previous
            // drop shrank to zero.
            SetEndBallAnimProgress(0f);
            QueueFirst(startPosTransform);
            
            // Each step from item i to item i+1 gets one segment, so a path of N items gets N-1
            // segments plus the entry and the final one; with one item only the entry and final
            // segments are queued.
            for (int i = 0; i < _ballPath.Length-1; i++)
                QueueNextPart(i);
            
            QueueLast(onDropEnd);
        }
        
        /// <summary>
        /// Entry arc from the spawn transform to the first grid object, aiming at the side the ball
        /// leaves toward next.
        /// </summary>
        private void QueueFirst(Transform startPosTransform)
        {
            var to = _ballPath[0].GridObject;
            Vector3 startPos = default;
            Vector3 endPos = default;

            // Rightward exits aim at the object's right hit point and leftward exits at its left
            // one; any other direction, or a one-item path, lands on top.
            Vector3 EndPos() => _ballPath.Length > 1
                ? (_ballPath[1].Direction switch
                {
                    PathfinderItem.Directions.Right => to.GetRandomRightHitPos(),
                    PathfinderItem.Directions.BottomRight => to.GetRandomRightHitPos(),
                    PathfinderItem.Directions.BottomLeft => to.GetRandomLeftHitPos(),
                    PathfinderItem.Directions.Left => to.GetRandomLeftHitPos(),
                    _ => to.GetTopHitPos()
                }) : to.GetTopHitPos();

            void QuadraticBezierUpdate(float t)
            {
                _currentSegmentT = t;
                transform.position = QuadraticBezierLerp(startPos, _midPoint, endPos, t);
            }
            void GetStartEndPos()
            {
                startPos = startPosTransform.position;
                endPos = EndPos();
                // Midpoint x lies between start and end by MidpointX_Normalized and y is offset
                // from the start; with start (0,10), end (2,8), 0.5 and 1 it is (1,11), giving an
                // arc that rises before falling.
                _midPoint = new Vector3(Mathf.Lerp(startPos.x, endPos.x, _startAnimationOptions.MidpointX_Normalized),
                    startPos.y + _startAnimationOptions.MidpointY, 0f);
            }
            
            // Rebuilds points from the spawn transform's current position; the refreshed points
            // are picked up by the next QuadraticBezierUpdate call.
            void GetLastStartPosition(float t)
            {
                GetStartEndPos();
                QuadraticBezierLerp(startPos, _midPoint, endPos, t);
            }
            
            GetStartEndPos();
            // Paths starting in the top grid row (y below 1) get the shorter 0.16 s entry, others
            // 0.24 s.
            float duration = _ballPath[0].GridPos.y < 1 ? 0.16f : 0.24f;
            
            EasingPath.EasingLinear(Path.Action(
                () =>
                {
                    _currentSegmentMovement = GetLastStartPosition;
                })
                , duration, 0f, 1f, QuadraticBezierUpdate)
                .Action(() =>
                {
                    _currentSegmentMovement = null;
                    // The next segment's rebuilt start re-evaluates this EndPos against the
                    // current layout.
                    _getLastStartPos = () => EndPos();
                });
        }
        
        private void OnBallDropEnd()
        {
            // A ball that never received a bet has nothing to report.
            if (_betData == null)
            {
                return;
            }
            UpdateNewBetOnResult();

            // The animated total built by SetBet and the Mult calls should match the server
            // TotalWin; a mismatch is only logged and the data value is still used below.
            if (_betData.TotalWin != _ballCurrentBet)
            {
                Log.Error($"Different bet result on animation and in data. Need = {_betData.TotalWin}, on ball = {_ballCurrentBet}");
            }

            if (_betData.TotalWin <= 0)
                return;

            // Event names are scoped by Index so only listeners for this place react; the text
            // position gives the score a world start point.
            Model.EventManager.Invoke(CommonUtils.Event(Index, "GotScore"), _betData.TotalWin, _ballCurrentBetText.transform.position);
            Model.EventManager.Invoke(CommonUtils.Event(Index, "ShowWin"), _betData);
        }

        private void AddNewBetToStatisticOnStart()
        {
            var statsData = new LastBetStatisticalData
            {
                Guid = _ballDropGuid,
                Time = _startDropTime,
                Bet = _betData!.Bet,
                OnEnd = false,
                PayKf = 0,
                Profit = 0
            };
            // The list must already exist under the place's LastBets field, since it is used
            // without a null check.
            var statsList = Model.Get<List<LastBetStatisticalData>>(CommonUtils.Field(_betData.Place, "LastBets"), null);
            
            statsList.Insert(0, statsData);
            // Keeps at most the 20 newest drops, evicting from the tail because new entries go to
            // the front.
            while (statsList.Count > 20)
                statsList.RemoveAt(statsList.Count - 1);
            
            Model.Refresh(CommonUtils.Field(_betData.Place, "LastBets"));
        }
        private void UpdateNewBetOnResult()
        {
            var statsList = Model.Get<List<LastBetStatisticalData>>(CommonUtils.Field(_betData!.Place, "LastBets"), null);
            // Matches by drop Guid, not position, because other drops may have inserted rows in
            // front since this one started.
            var i = statsList.FindIndex(x => x.Guid == _ballDropGuid);
            
            // The row is gone if 20 newer drops started before this one finished; the result is
            // then not recorded.
            if (i < 0) return;
            
            var statsData = new LastBetStatisticalData
            {
                Guid = _ballDropGuid,
                Time = _startDropTime,
                Bet = _betData.Bet,
                OnEnd = true,
                PayKf = _betData.TotalKf,
                Profit = _betData.TotalWin
            };
            
            statsList[i] = statsData;
            Model.Refresh(CommonUtils.Field(_betData.Place, "LastBets"));
        }

        public void SetBet(long bet)
        {
            _ballCurrentBet = bet;
            UpdateBetText();
        }
        public void MultBet(long mult)
        {
            _ballCurrentBet *= mult;
            UpdateBetText();
        }
        public void MultBetOnEnd(long mult)
        {
            _ballCurrentBet *= mult;
            // The multiplier is in hundredths: bet 250 with 150 gives 37500/100 = 375, while bet 3
            // with 50 truncates to 1.
            _ballCurrentBet /= 100;
            // When the result truncates to 0 the text keeps showing the previous amount.
            if (_ballCurrentBet > 0)
            {
                UpdateBetText();
            }
        }
        private void UpdateBetText()
        {
            _ballCurrentBetText.text = GameUtils.FormatValue(_ballCurrentBet, string.Empty, string.Empty);
        }

        public void ResetBonus()
        {
            BallCurrentBonus = 0;
            _ballShineContainer.gameObject.SetActive(false);
            _ballShineContainer.localScale = _ballShineScaleStages[0];
        }
        public void IncreaseBonus()
        {
            // Advances one stage but never past the last: with three stages the bonus goes 0, 1, 2
            // and then stays at 2 without replaying the animation.
            var lastId = Math.Min(_ballShineScaleStages.Length - 1, BallCurrentBonus + 1);
            if (lastId <= BallCurrentBonus) return;
            BallCurrentBonus = lastId;
            ShowScaleAnim();
        }

        private void ShowScaleAnim()
        {
            _ballShineContainer.gameObject.SetActive(true);
            var startScale = _ballShineContainer.localScale;
            var endScale = _ballShineScaleStages[BallCurrentBonus];
            // Runs on a path from CreateNewPath rather than the flight Path, so the shine grows
            // without delaying queued flight segments.
            EasingPath.EasingLinear(CreateNewPath(false), _shineScaleTime, 0f, 1f, progress =>
            {
                var curvedProgress = _shineScaleCurve.Evaluate(progress);
                // Unclamped lerp lets a curve that overshoots 1 scale past the target stage before
                // settling.
                _ballShineContainer.localScale = Vector3.LerpUnclamped(startScale, endScale, curvedProgress);
            });
        }

        public void QueueNextPart(int currentPathID)
        {
            // A bounce needs the step after next to know where the ball heads after leaving the
            // nail.
            var hasPartAfterNext = _ballPath.Length > currentPathID + 2;
            // Range(0, 3) on ints returns 0, 1 or 2, so a bounce is attempted two times in three.
            var bounceChance = Random.Range(0, 3) > 0;

            var from = _ballPath[currentPathID].GridObject;

            var to = _ballPath[currentPathID + 1];
            if (bounceChance && hasPartAfterNext)
            {
                var canBounceRight = false;
                if (to.IsBottomRight)
                {
                    // The second null test uses Unity's overloaded equality, which also rejects a
                    // destroyed nail that the type pattern alone would accept.
                    if (from.Near[PathfinderItem.Directions.Right].GridObject is GridNail gridNail && gridNail != null)
                    {
                        canBounceRight = !gridNail.IsX2;
                    }
                }

                var canBounceLeft = false;
                if (to.IsBottomLeft)
                {
                    if (from.Near[PathfinderItem.Directions.Left].GridObject is GridNail gridNail && gridNail != null)
                    {
                        canBounceLeft = !gridNail.IsX2;
                    }
                }

                // A bounce is only drawn when the ball later heads back toward the nail's side,
                // e.g. down-right, rebound off the right nail, then left or down.
                if ((canBounceRight && _ballPath[currentPathID + 2].IsLeftOrDown) ||
                    (canBounceLeft && _ballPath[currentPathID + 2].IsRightOrDown))
                {
                    AddBouncePart(currentPathID);
                    return;
                }
            }

            var dir = to.Direction;
            var srcPart = dir switch
            {
                PathfinderItem.Directions.Right => _sideAnimationOptions[Random.Range(0, _sideAnimationOptions.Length)],
                PathfinderItem.Directions.Left => _sideAnimationOptions[Random.Range(0, _sideAnimationOptions.Length)],
                _ => _downAnimationOptions[Random.Range(0, _downAnimationOptions.Length)]
            };
            // Duration varies by up to 10% either way: a 0.3 s option runs between 0.27 and 0.33
            // s.
            float duration = srcPart.Duration * Random.Range(0.9f, 1.1f); 
            
            bool HasPartAfterNext() => _ballPath.Length > currentPathID + 2;
            Vector3 EndPos() => HasPartAfterNext() 
                ? ( _ballPath[currentPathID + 2].Direction switch
                {
                    PathfinderItem.Directions.Right => to.GridObject.GetRandomRightHitPos(),
                    PathfinderItem.Directions.BottomRight => to.GridObject.GetRandomRightHitPos(),
                    PathfinderItem.Directions.BottomLeft => to.GridObject.GetRandomLeftHitPos(),
                    PathfinderItem.Directions.Left => to.GridObject.GetRandomLeftHitPos(),
                    _ => to.GridObject.GetTopHitPos()
                }) : to.GridObject.GetTopHitPos();
            
            void GetStartEndPos(bool updateStart)
            {
                // With updateStart the start comes from the previous segment's end under the
                // current layout, falling back to the source object's top point; otherwise it is
                // where the ball is now.
                _startPos = updateStart ? _getLastStartPos?.Invoke() ?? from.GetTopHitPos() : transform.position;
                _endPos = EndPos();
                _midPoint = new Vector3(Mathf.Lerp( _startPos.x,  _endPos.x, srcPart.MidpointX_Normalized),
                     _startPos.y + srcPart.MidpointY, 0f);
            }
            
            void GetLastStartPosition(float t)
            {
                GetStartEndPos(true);
                QuadraticBezierLerp( _startPos,  _midPoint,  _endPos, t);
            }
            
            void QuadraticBezierUpdate(float t)
            {
                _currentSegmentT = t;
                transform.position = QuadraticBezierLerp(_startPos, _midPoint, _endPos, t);
            }

            EasingPath.EasingLinear(Path.Action(
                    () =>
                    {
                        // Hits the object being left at the moment the segment starts.
                        from.Hit(this);
                        GetStartEndPos(false);
                        _rotationSpeed = Random.Range(_minRotation, _maxRotation);
                        // Rightward moves negate the speed so the spin direction follows the
                        // travel direction.
                        if (dir == PathfinderItem.Directions.Right || dir == PathfinderItem.Directions.BottomRight || dir == PathfinderItem.Directions.TopRight)
                            _rotationSpeed *= -1;
                        _currentSegmentMovement = GetLastStartPosition;
                    })
                , duration, 0f, 1f, QuadraticBezierUpdate)
                .Action(() =>
                        {
                            _getLastStartPos = () => EndPos();
                            _currentSegmentMovement = null;
                        }
                );
        }

        /// <summary>
        /// Replaces one normal step with two arcs sharing one jittered duration: 55% to the side
        /// nail's near face, then 45% on to the step's target, e.g. 0.4 s splits into 0.22 and 0.18
        /// s.
        /// </summary>
        public void AddBouncePart(int currentPathID)
        {
            var from = _ballPath[currentPathID].GridObject;
            var to = _ballPath[currentPathID + 1].GridObject;
            var dir = _ballPath[currentPathID + 1].Direction;

            AGridObject bounceTarget;
            // A bottom-right step rebounds off the right neighbour's left face, any other step off
            // the left neighbour's right face.
            if (dir == PathfinderItem.Directions.BottomRight)
            {
                bounceTarget = _ballPath[currentPathID].GridObject.Near[PathfinderItem.Directions.Right].GridObject;
            }
            else
            {
                bounceTarget = _ballPath[currentPathID].GridObject.Near[PathfinderItem.Directions.Left].GridObject;
            }

            var srcPart = _bounceAnimationOptions;
            float duration = srcPart.Duration * Random.Range(0.9f, 1.1f);
            
            Vector3 EndPos()
            {
                return dir == PathfinderItem.Directions.BottomRight
                    ? bounceTarget.GetLeftSideBouncePos()
                    : bounceTarget.GetRightSideBouncePos();
            }

            // Aims like QueueNextPart's EndPos, but from the step's target because the bounce has
            // already consumed the nail.
            Vector3 NextEndPos() => _ballPath.Length > currentPathID + 2
                ? (_ballPath[currentPathID + 2].Direction switch
                {
                    PathfinderItem.Directions.Right => to.GetRandomRightHitPos(),
                    PathfinderItem.Directions.BottomRight => to.GetRandomRightHitPos(),
                    PathfinderItem.Directions.BottomLeft => to.GetRandomLeftHitPos(),
                    PathfinderItem.Directions.Left => to.GetRandomLeftHitPos(),
                    _ => to.GetTopHitPos()
                }) : to.GetTopHitPos();

            bool RotatesBack() => dir == PathfinderItem.Directions.Right || dir == PathfinderItem.Directions.BottomRight || dir == PathfinderItem.Directions.TopRight;
            
            void GetStartEndPos(bool updateStart)
            {
                _startPos = updateStart ? _getLastStartPos?.Invoke() ?? from.GetTopHitPos() : transform.position;
                if (dir == PathfinderItem.Directions.BottomRight)
                {
                    _endPos = bounceTarget.GetLeftSideBouncePos();
                }
                else
                {
                    _endPos = bounceTarget.GetRightSideBouncePos();
                }
                _midPoint = new Vector3(Mathf.Lerp( _startPos.x,  _endPos.x, srcPart.MidpointX_Normalized),
                     _startPos.y + srcPart.MidpointY, 0f);
            }

            void GetNextStartEndPos(bool updateStart)
            {
                _startPos = updateStart ? _getLastStartPos?.Invoke() ?? from.GetTopHitPos() : transform.position;
                _endPos = NextEndPos();
                _midPoint = new Vector3(Mathf.Lerp( _startPos.x,  _endPos.x, srcPart.MidpointX_Normalized),
                     _startPos.y + srcPart.MidpointY, 0f);
            }
            
            void GetLastStartPosition(float t)
            {
                GetStartEndPos(true);
                QuadraticBezierLerp( _startPos,  _midPoint,  _endPos, t);
            }

            void GetNextLastStartPosition(float t)
            {
                GetNextStartEndPos(true);
                QuadraticBezierLerp( _startPos,  _midPoint,  _endPos, t);
            }
            
            void QuadraticBezierUpdate(float t)
            {
                _currentSegmentT = t;
                transform.position = QuadraticBezierLerp(_startPos, _midPoint, _endPos, t);
            }
            
            // The inner easing returns the Path, so the queue order is start action, first arc,
            // mid action, second arc, end action.
            EasingPath.EasingLinear(
                        EasingPath.EasingLinear(Path.Action(
                                    () =>
                                    {
                                        from.Hit(this);
                                        GetStartEndPos(false);
                                        _rotationSpeed = Random.Range(_minRotation, _maxRotation);
                                        if (RotatesBack())
                                            _rotationSpeed *= -1;
                                        _currentSegmentMovement = GetLastStartPosition;
                                    })
                            , duration*0.55f, 0, 1, QuadraticBezierUpdate)
                            .Action(() =>
                                    {
                                        // Points the second arc's rebuilt start at the bounce face
                                        // before the nail is hit.
                                        _getLastStartPos = () => EndPos();
                                        _rotationSpeed *= -1;
                                        bounceTarget.Hit(this);
                                        // The second arc starts from the ball's actual position at
                                        // the nail and reuses the bounce options for its midpoint.
                                        GetNextStartEndPos(false);
                                        _rotationSpeed = Random.Range(_minRotation, _maxRotation);
                                        if (RotatesBack())
                                            _rotationSpeed *= -1;
                                        _currentSegmentMovement = GetNextLastStartPosition;
                                    }
                            )
                , duration*0.45f, 0, 1, QuadraticBezierUpdate)
                .Action(() =>
                    {
                        // Lets the following segment rebuild its start from the target point this
                        // bounce ended on.
                        _getLastStartPos = () => NextEndPos();
                        _currentSegmentMovement = null;
                    }
                );
        }

        private void QueueLast(Action onDropEnd)
        {
            var last = _ballPath[^1];

            // Any final item that is not Out should be a cup; Out means the ball leaves the board.
            if (last.Type != PathfinderItem.Types.Out)
            {
                // Try find cup component on cup 
                if (last.GridObject as GridCup)
                {
                    Path.Action(() => { last.GridObject.Hit(this); });
                }
                else
                {
                    Log.Error($"Error on ball drop. No cup on position {last.GridPos}");
                }

                // Queued whether or not a cup was found, so the drop always completes and the
                // callback always runs.
                QueueOnBallEnd(onDropEnd);
            }
            else
            {
                PathfinderItem.Directions dir;
                // Falls toward bottom-right when that neighbour is Out, otherwise toward
                // bottom-left.
                if (last.GridObject.Near[PathfinderItem.Directions.BottomRight].Type == PathfinderItem.Types.Out)
                    dir = PathfinderItem.Directions.BottomRight;
                else
                    dir = PathfinderItem.Directions.BottomLeft;

                SendOut(last.GridObject, dir, onDropEnd);
            }
        }

        /// <summary>
        /// Off-board fall that ends the drop itself, without the shrink animation QueueOnBallEnd
        /// plays.
        /// </summary>
        private void SendOut(AGridObject from, PathfinderItem.Directions outDir, Action onDropEnd)
        {
            var srcPart = _downAnimationOptions[Random.Range(0, _downAnimationOptions.Length)];
            float duration = Random.Range(1.5f, 1.8f);
            
            void GetStartEndPos(bool updateStart)
            {
                _startPos = updateStart ? _getLastStartPos?.Invoke() ?? from.GetTopHitPos() : transform.position;
                float xOffset = 3f;
                float yOffset = 50f;

                // Only leftward directions move the end 3 units left; every other direction goes 3
                // units right, always 50 units down.
                _endPos = outDir switch
                {
                    PathfinderItem.Directions.BottomLeft => new Vector3(_startPos.x - xOffset, _startPos.y - yOffset, 0f),
                    PathfinderItem.Directions.Left => new Vector3(_startPos.x - xOffset, _startPos.y - yOffset, 0f),
                    PathfinderItem.Directions.TopLeft => new Vector3(_startPos.x - xOffset, _startPos.y - yOffset, 0f),
                    _ => new Vector3(_startPos.x + xOffset, _startPos.y - yOffset, 0f)
                };
                _midPoint = new Vector3(Mathf.Lerp(_startPos.x, _endPos.x, srcPart.MidpointX_Normalized), _startPos.y + srcPart.MidpointY, 0f);
            }
            
            void GetLastStartPosition(float t)
            {
                GetStartEndPos(true);
                QuadraticBezierLerp( _startPos,  _midPoint,  _endPos, t);
            }
            
            void QuadraticBezierUpdate(float t)
            {
                _currentSegmentT = t;
                transform.position = QuadraticBezierLerp(_startPos, _midPoint, _endPos, t);
            }
            
            EasingPath.EasingLinear(Path.Action(
                        () =>
                        {
                            from.Hit(this);
                            GetStartEndPos(false);
                            _rotationSpeed = Random.Range(_minRotation, _maxRotation);
                            if (outDir == PathfinderItem.Directions.Right || outDir == PathfinderItem.Directions.BottomRight || outDir == PathfinderItem.Directions.TopRight)
                                _rotationSpeed *= -1;
                            _currentSegmentMovement = GetLastStartPosition;
                        })
                , duration, 0f, 1f, QuadraticBezierUpdate)
                .Action(() => {
                            _currentSegmentMovement = null;
                            // Clearing both fields stops any later layout change from moving the
                            // finished ball.
                            _getLastStartPos = null;
                            OnBallDropEnd();
                            onDropEnd();
                        });
        }

        private void QueueOnBallEnd(Action onDropEnd)
        {
            Path.Action(() =>
                    {
                        // Stops the spin before results are reported while the ball rests in the
                        // cup.
                        _rotationSpeed = 0;
                        OnBallDropEnd();
                        _currentSegmentT = 1;
                        // Keeps a movement handler during the end animation, refreshing only
                        // _startPos; with t fixed at 1 no Bezier position is applied.
                        _currentSegmentMovement = t =>
                        {
                            if (_getLastStartPos != null)
                            {
                                _startPos = _getLastStartPos();
                                return;
                            }
                            var last = _ballPath[^1];
                            _startPos = last.GridObject.transform.position;
                        };
                    }
            );

            if (_betData!.TotalWin > 0)
            {
                // Winning balls hide the ball and text at once rather than fading over
                // END_BALL_ANIM_TIME.
                Path.Action(() => SetEndBallAnimProgress(1f));
            }
            else
            {
                EasingPath.EasingLinear(Path, END_BALL_ANIM_TIME, 0f, 1f, SetEndBallAnimProgress);
            }
            
            Path.Action(() =>
                        {
                            _currentSegmentMovement = null;
                            _getLastStartPos = null;
                            // Runs after the end animation on the same Path, so the caller sees
                            // the drop as finished only once the ball is hidden.
                            onDropEnd?.Invoke();
                        });
        }
        
        private void SetEndBallAnimProgress(float progress)
        {
            // Scale and alpha fall as progress rises: 0 gives full size, 0.4 gives 0.6, 1 hides
            // the ball and text.
            var scaleProgress = Mathf.Clamp01(1f - progress);
            _ballCurrentBetText.transform.localPosition =
                _ballCurrentBetText.transform.localPosition.SetY(_betTextPosAnim.Evaluate(progress));
            _ballCurrentBetText.alpha = scaleProgress;
            _ballRotation.localScale = new Vector3(scaleProgress, scaleProgress, scaleProgress);
        }

        private void UpdateRotation(float deltaTime)
        {
            if (_rotationSpeed != 0)
            {
                // Adds speed × 100 × deltaTime degrees around z: speed 5 at a 0.016 s frame turns
                // 8 degrees.
                _ballRotation.rotation = Quaternion.Euler(0, 0, _ballRotation.eulerAngles.z + _rotationSpeed * 100 * deltaTime);
            }
        }

        public Vector3 QuadraticBezierLerp(Vector3 start, Vector3 mid, Vector3 end, float t)
        {
            // Lerping the two lerps gives a quadratic Bezier point; at t = 0.5 it is 0.25 start +
            // 0.5 mid + 0.25 end.
            return Vector3.Lerp(Vector3.Lerp(start, mid, t), Vector3.Lerp(mid, end, t), t);
        }
    }
}
