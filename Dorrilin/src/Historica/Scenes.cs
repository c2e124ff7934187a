/*
 * Gives game objects a static entry point to whichever Stage is current and defines the base for
 * frame-driven scenes. GameHelper holds one Stage reference set through SetStage. Nearly every
 * member forwards to it, either routing objects into ghost or normal queues or resolving a ghost's
 * target by looking up another object's state at an earlier frame. Two shared Mersenne Twister
 * generators are seeded from the clock, and InitRandomSeed can reseed the first one. Scene maps
 * game actions to engine key slots, packs them into an input byte, and paces its loop to about 60
 * frames per second against a stopwatch started in its constructor.
 */
using System;
using System.Collections.Generic;
using Dorrilin.orzEngine;

namespace Dorrilin.Historica
{
    /// <summary>
    /// Static, so all callers share one stage, one score cache and both generators. Members that
    /// dereference _stage throw NullReferenceException while it is null, so SetStage must be given
    /// a stage first. GetMaxScore instead falls back to a cached score.
    /// </summary>
    public static class GameHelper
    {
        /// <summary>
        /// Score copied from the last stage cleared out through SetStage(null), so GetMaxScore
        /// still has a value once no stage is active. It stays 0 until that first happens.
        /// </summary>
        private static int _maxScore = 0;
        private static Stage _stage;

        /// <summary>
        /// Passing null while a stage is set first copies that stage's max score into _maxScore.
        /// Replacing one stage directly with another skips the copy, so the cache keeps its older
        /// value. Example: the stage reports 5000, then SetStage(null) is called, and GetMaxScore
        /// returns 5000 until a new stage is set.
        /// </summary>
        public static void SetStage(Stage stage)
        {
            if (stage == null && _stage != null)
                _maxScore = _stage.GetMaxScore();
            _stage = stage;
        }

        /// <summary>
        /// Seeded from the current time at type load. InitRandomSeed swaps in a generator with a
        /// chosen seed, so the same seed yields the same sequence.
        /// </summary>
        public static jp.takel.PseudoRandom.MersenneTwister rand
            = new jp.takel.PseudoRandom.MersenneTwister(Util.GetCurrentTime());

        /// <summary>
        /// A separate generator that InitRandomSeed leaves untouched, so draws from it do not shift
        /// the sequence produced by rand.
        /// </summary>
        public static jp.takel.PseudoRandom.MersenneTwister randVisual
            = new jp.takel.PseudoRandom.MersenneTwister(Util.GetCurrentTime());

        public static bool IsDemoMode = false;

        private static int _replayStage = 0;
        /// <summary>
        /// _replayStage is never changed, so the name is always "replay0.dat".
        /// </summary>
        public static string GetNextReplayFile()
        {
            return string.Format("replay{0}.dat", _replayStage);
        }

        /// <summary>
        /// Looks up the header in Stage's static table by the shot's UniqueID. The struct is passed
        /// by ref but is only read.
        /// </summary>
        public static PlayerShotHeader GetHeader(ref PlayerShot shot)
        {
            return Stage._PlayerShotHeaders[shot.UniqueID];
        }

        public static EnemyShotHeader GetHeader(ref EnemyShot shot)
        {
            return Stage._EnemyShotHeaders[shot.UniqueID];
        }

        /// <summary>
        /// IsGhost chooses between separate ghost and normal Stage queues. The shot, player and
        /// effect overloads below use the same split.
        /// </summary>
        public static void Next(ref Enemy o)
        {
            if (o.IsGhost)
                _stage.AddNextGhostEnemy(ref o);
            else
                _stage.AddNextEnemy(ref o);
        }

        public static void Next(ref EnemyShot o)
        {
            if (o.IsGhost)
                _stage.AddNextGhostEnemyShot(ref o);
            else
                _stage.AddNextEnemyShot(ref o);
        }

        public static void Next(ref PlayerShot o)
        {
            if (o.IsGhost)
                _stage.AddNextGhostPlayerShot(ref o);
            else
                _stage.AddNextPlayerShot(ref o);
        }

        public static void Next(ref Player o)
        {
            if (o.IsGhost)
                _stage.AddNextGhostPlayer(ref o);
            else
                _stage.AddNextPlayer(ref o);
        }

        /// <summary>
        /// Backgrounds are not checked for IsGhost and always go to the normal queue.
        /// </summary>
        public static void Next(ref BackGround o)
        {
            _stage.AddNextBackGround(ref o);
        }

        public static void Next(ref Effect o)
        {
            if (o.IsGhost)
                _stage.AddNextGhostEffect(ref o);
            else
                _stage.AddNextEffect(ref o);
        }



        /// <summary>
        /// Calls a different Stage method than Next and does not branch on IsGhost.
        /// </summary>
        public static void AddNewEnemy(ref Enemy o)
        {
            _stage.AddNextNewEnemy(ref o);
        }

        //必ずオフセット0なのでそこらへんは使う人が考慮しないといけない
        public static void AddNewEnemyShot(
            EnemyShotType type,
            Microsoft.DirectX.Vector2 position,
            float direction,
            float speed,
            ushort attack,
            int parentID)
        {
            _stage.AddNextNewEnemyShot(type, position, direction, speed, attack, parentID);
        }

        public static void AddNewEnemyShotIfExist(
            int targetEnemyID,
            bool frameAbsolute,
            int frameOffset,
            int newParentID)
        {
            _stage.AddNextNewEnemyShotIfExist(targetEnemyID, frameAbsolute, frameOffset, newParentID);
        }



        public static void AddNewPlayerShot(
            PlayerShotType type,
            Microsoft.DirectX.Vector2 position,
            Microsoft.DirectX.Vector2 velocity,
            ushort attack,
            int playerID)
        {
            _stage.AddNextNewPlayerShot(type, position, velocity, attack, playerID);
        }

        /// <summary>
        /// Copies the target player's recorded state from frameOffset frames ago and queues that
        /// copy as a ghost. Example: with StageFrameCount 300 and frameOffset 60, the state at
        /// stage frame 240 is used. If the lookup fails, nothing is added.
        /// </summary>
        public static void AddNewGhostPlayer(int targetPlayerID, int frameOffset)
        {
            Player info;
            if (_stage.QueryObjectInfoInStageFrame(out info, targetPlayerID, _stage.StageFrameCount - frameOffset))
            {
                // Stamping the target ID and offset onto the copy is what lets
                // QueryGhostTargetInfo find the same target on later frames.
                info.GhostTargetID = targetPlayerID;
                info.GhostOffset = frameOffset;
                _stage.AddNextNewGhostPlayer(ref info);
            }
        }

        /// <summary>
        /// Same steps as AddNewGhostPlayer, for enemies. GhostOffsetAbsolute is not set here, so
        /// the copy keeps whatever the recorded state held.
        /// </summary>
        public static void AddNewGhostEnemy(int targetEnemyID, int frameOffset)
        {
            Enemy info;
            if (_stage.QueryObjectInfoInStageFrame(out info, targetEnemyID, _stage.StageFrameCount - frameOffset))
            {
                info.GhostTargetID = targetEnemyID;
                info.GhostOffset = frameOffset;
                _stage.AddNextNewGhostEnemy(ref info);
            }
        }

        public static void AddNewGhostEnemyIfExist(int frameOffset)
        {
            _stage.AddNewGhostEnemyIfExist(frameOffset);
        }


        public static void AddNewEffect(EffectType type, ref Effect o)
        {
            _stage.AddNextNewEffect(type, ref o);
        }

        public static void AddNewGhostPlayerShotIfExist(
            int targetPlayerID,
            bool frameAbsolute,
            int frameOffset,
            int newParentID)
        {
            _stage.AddNewGhostPlayerShotIfExist(
                targetPlayerID, frameAbsolute, frameOffset, newParentID);
        }

        public static void AddNewGhostEnemyShotIfExist(
            int targetEnemyID,
            int frameOffset,
            int newParentID)
        {
            _stage.AddNewGhostEnemyShotIfExist(
                targetEnemyID, frameOffset, newParentID);
        }



        /// <summary>
        /// Finds the state a ghost should follow. A non-ghost gets a default Player and false. With
        /// GhostOffsetAbsolute set, GhostOffset is first translated through QueryTrueFrameLink and
        /// then looked up in true-frame terms; if that link fails, the result is a default Player
        /// and false. Otherwise GhostOffset counts back from the current stage frame, e.g. 300 − 45
        /// = 255.
        /// </summary>
        public static bool QueryGhostTargetInfo(out Player info, ref Player src)
        {
            if (!src.IsGhost)
            {
                info = new Player();
                return false;
            }

            if (src.GhostOffsetAbsolute)
            {
                // The out argument overwrites src.GhostOffset even when QueryTrueFrameLink returns
                // false. Because src is by ref, the caller's struct keeps the translated value
                // after the call.
                if (_stage.QueryTrueFrameLink(src.GhostOffset, out src.GhostOffset))
                    return _stage.QueryObjectInfoInTrueFrame(out info, src.GhostTargetID, src.GhostOffset);
                else
                {
                    info = new Player();
                    return false;
                }
            }
            else
            {
                return _stage.QueryObjectInfoInStageFrame(out info, src.GhostTargetID, _stage.StageFrameCount - src.GhostOffset);
            }
        }

        /// <summary>
        /// Same resolution as the Player overload, applied to player shots, including the
        /// write-back into src.GhostOffset.
        /// </summary>
        public static bool QueryGhostTargetInfo(out PlayerShot info, ref PlayerShot src)
        {
            if (!src.IsGhost)
            {
                info = new PlayerShot();
                return false;
            }

            if (src.GhostOffsetAbsolute)
            {
                if (_stage.QueryTrueFrameLink(src.GhostOffset, out src.GhostOffset))
                    return _stage.QueryObjectInfoInTrueFrame(out info, src.GhostTargetID, src.GhostOffset);
                else
                {
                    info = new PlayerShot();
                    return false;
                }
            }
            else
            {
                return _stage.QueryObjectInfoInStageFrame(out info, src.GhostTargetID, _stage.StageFrameCount - src.GhostOffset);
            }
        }

        /// <summary>
        /// Same resolution for enemies. A non-ghost or a failed frame link yields a default Enemy
        /// and false.
        /// </summary>
        public static bool QueryGhostTargetInfo(out Enemy info, ref Enemy src)
        {
            if (!src.IsGhost)
            {
                info = new Enemy();
                return false;
            }

            if (src.GhostOffsetAbsolute)
            {
                if (_stage.QueryTrueFrameLink(src.GhostOffset, out src.GhostOffset))
                    return _stage.QueryObjectInfoInTrueFrame(out info, src.GhostTargetID, src.GhostOffset);
                else
                {
                    info = new Enemy();
                    return false;
                }
            }
            else
            {
                return _stage.QueryObjectInfoInStageFrame(out info, src.GhostTargetID, _stage.StageFrameCount - src.GhostOffset);
            }
        }

        /// <summary>
        /// Same resolution for enemy shots.
        /// </summary>
        public static bool QueryGhostTargetInfo(out EnemyShot info, ref EnemyShot src)
        {
            if (!src.IsGhost)
            {
                info = new EnemyShot();
                return false;
            }

            if (src.GhostOffsetAbsolute)
            {
                if (_stage.QueryTrueFrameLink(src.GhostOffset, out src.GhostOffset))
                    return _stage.QueryObjectInfoInTrueFrame(out info, src.GhostTargetID, src.GhostOffset);
                else
                {
                    info = new EnemyShot();
                    return false;
                }
            }
            else
            {
                return _stage.QueryObjectInfoInStageFrame(out info, src.GhostTargetID, _stage.StageFrameCount - src.GhostOffset);
            }
        }

        /// <summary>
        /// Same resolution for effects. Relative offsets are measured from the current
        /// StageFrameCount.
        /// </summary>
        public static bool QueryGhostTargetInfo(out Effect info, ref Effect src)
        {
            if (!src.IsGhost)
            {
                info = new Effect();
                return false;
            }

            if (src.GhostOffsetAbsolute)
            {
                if (_stage.QueryTrueFrameLink(src.GhostOffset, out src.GhostOffset))
                    return _stage.QueryObjectInfoInTrueFrame(out info, src.GhostTargetID, src.GhostOffset);
                else
                {
                    info = new Effect();
                    return false;
                }
            }
            else
            {
                return _stage.QueryObjectInfoInStageFrame(out info, src.GhostTargetID, _stage.StageFrameCount - src.GhostOffset);
            }
        }


        public static void ErasePlayerShot()
        {
            
        }

        public static void EraseEnemy()
        {
            
        }

        public static void EraseEnemyShot()
        {
            
        }


        /// <summary>
        /// Key state reaches game objects through the stage, not through a Scene reference.
        /// </summary>
        public static bool GetKeyState(GameActions action)
        {
            return _stage.GetKeyState(action);
        }

        public static bool GetKeyHitState(GameActions action)
        {
            return _stage.GetKeyHitState(action);
        }

        public static Microsoft.DirectX.Vector2 ScreenSize
        {
            get { return _stage.ScreenSize; }
        }

        /// <summary>
        /// The boolean comes straight from Stage.AddScore.
        /// </summary>
        public static bool AddScore(int score, float ratio)
        {
            return _stage.AddScore(score, ratio);
        }

        /// <summary>
        /// Falls back to the score cached by SetStage(null) when no stage is set.
        /// </summary>
        public static int GetMaxScore()
        {
            if(_stage != null)
                return _stage.GetMaxScore();
            else
                return _maxScore;
        }

        public static bool PlayerDamage()
        {
            return _stage.PlayerDamage();
        }

        public static void AddCollisionInfo(ObjectType type, ref CollisionInfo info)
        {
            _stage.AddCollisionInfo(type, ref info);
        }

        /// <summary>
        /// Passes -1 as the player ID. What that selects is decided by Stage.GetPlayer.
        /// </summary>
        public static Player GetPlayer()
        {
            return GetPlayer(-1);
        }

        public static Player GetPlayer(int playerID)
        {
            return _stage.GetPlayer(playerID);
        }

        public static Stage GetStage()
        {
            return _stage;
        }

        /// <summary>
        /// Only rand is replaced; randVisual keeps its time-based seed.
        /// </summary>
        public static void InitRandomSeed(uint randomSeed)
        {
            rand = new jp.takel.PseudoRandom.MersenneTwister(randomSeed);
        }
    }

    /// <summary>
    /// シーンを表す抽象クラス。
    /// </summary>
    public abstract class Scene
    {
        /// <summary>
        /// メインループを表す反復子メソッド。
        /// </summary>
        public abstract IEnumerable<Scene> MainLoop();

        /// <summary>
        /// Orz.Engine への参照。
        /// </summary>
        public readonly Engine Engine;

        /// <summary>
        /// 画面サイズ
        /// </summary>
        public readonly Microsoft.DirectX.Vector2 ScreenSize 
            = new Microsoft.DirectX.Vector2(1200, 1600);

        /// <summary>
        /// 時刻み
        /// </summary>
        protected readonly System.Diagnostics.Stopwatch Clock
            = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// 初期化を行う。
        /// </summary>
        protected Scene(Engine engine)
        {
            // Clock starts at construction, so timings passed to TryWaitForNextTiming must come
            // from this same Clock.
            Engine = engine;
            Clock.Start();
        }

        /// <summary>
        /// Converts an action to an index into Engine.KeyState and KeyStateHit. Slots 0–3 hold Up,
        /// Right, Down and Left in that order, and Shot, Barrier, Next and Escape take 4–7.
        /// </summary>
        private static int GetKeyMapping(GameActions action)
        {
            switch (action)
            {
                case GameActions.Up: return 0;
                case GameActions.Down: return 2;
                case GameActions.Left: return 3;
                case GameActions.Right: return 1;
                case GameActions.Shot: return 4;
                case GameActions.Barrier: return 5;
                case GameActions.Next: return 6;
                case GameActions.Escape: return 7;
                // Any other action reads slot 0, the same key as Up.
                default: return 0;
            }
        }

        public bool GetKeyState(GameActions action)
        {
            return Engine.KeyState[GetKeyMapping(action)];
        }

        public bool GetKeyHitState(GameActions action)
        {
            return Engine.KeyStateHit[GetKeyMapping(action)];
        }


        /// <summary>
        /// Packs six held actions into one byte: Up 0x1, Right 0x2, Down 0x4, Left 0x8, Shot 0x10
        /// and Barrier 0x20. Next and Escape are left out. Example: holding Up and Shot gives 0x11.
        /// </summary>
        public byte GetKeyInputByte()
        {
            return (byte)
                ((Engine.KeyState[GetKeyMapping(GameActions.Up)]? 0x1 : 0x0) |
                (Engine.KeyState[GetKeyMapping(GameActions.Right)]? 0x2 : 0x0) |
                (Engine.KeyState[GetKeyMapping(GameActions.Down)]? 0x4 : 0x0) |
                (Engine.KeyState[GetKeyMapping(GameActions.Left)]? 0x8 : 0x0) |
                (Engine.KeyState[GetKeyMapping(GameActions.Shot)]? 0x10 : 0x0) |
                (Engine.KeyState[GetKeyMapping(GameActions.Barrier)]? 0x20 : 0x0));
        }


        /// <summary>
        /// Waits for the next frame boundary, 16.67 ms (1000/60) after lastTime. Returns true, with
        /// nextLastTime set to the clock reading, once the boundary is reached or already past.
        /// Returns false, with nextLastTime left equal to lastTime, if three passes end still
        /// early, so callers must check the result.
        /// </summary>
        protected bool TryWaitForNextTiming(double lastTime, out double nextLastTime)
        {
            nextLastTime = lastTime;
            for (int i = 0; i < 3; i++)
            {
                // Milliseconds left until the boundary. Example: lastTime 100 and an elapsed time
                // of 105 give diff ≈ 11.67.
                double diff = lastTime + 16.666666666666668 - Clock.Elapsed.TotalMilliseconds;
                if (diff > 1)
                {
                    // Sleeps only when more than 3 ms remain, for diff − 1 ms capped at 5, so the
                    // 11.67 case sleeps 5 ms. With diff between 1 and 3, a pass does nothing, so
                    // such calls return false almost at once.
                    if (diff > 3)
                        System.Threading.Thread.Sleep(Math.Min((int)(diff - 1), 5));
                }
                else if (diff > 0)
                {
                    // In the last millisecond the method spins instead of sleeping, so it returns
                    // close to the boundary.
                    while (diff > 0)
                    {
                        System.Threading.Thread.SpinWait(1000);
                        diff = lastTime + 16.666666666666668 - Clock.Elapsed.TotalMilliseconds;
                    }
                    // The new baseline is the time actually reached, not lastTime plus one frame,
                    // so any overshoot moves every later boundary by the same amount.
                    nextLastTime = Clock.Elapsed.TotalMilliseconds;
                    return true;
                }
                else
                {
                    // Already late, so it returns at once and restarts the baseline from the
                    // current time.
                    nextLastTime = Clock.Elapsed.TotalMilliseconds;
                    return true;
                }
            }
            return false;
        }

    }

    /// <summary>
    /// リプレイ記録する必要がある変数にはこの属性をつけよう。
    /// <para>FieldにしかつけられないのでProperty変数の場合Field変数を用意してね</para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StageReplayInfo : Attribute
    {

    }
}
