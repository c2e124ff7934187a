//----------------------------------------------------------------------
// ステージ[Stage.cs]
//----------------------------------------------------------------------
using System;
using System.Collections.Generic;

using Dorrilin.orzEngine;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Dorrilin.audio;

namespace Dorrilin.Historica
{
    /// <summary>
    /// ゲームシーン：ステージ。
    /// オブジェクトは種類ごとに今のフレームと次のフレームのレコードを持ち、次のフレームは
    /// 一つの真フレームとして履歴に記録される。
    /// </summary>
    public sealed class Stage : Scene
    {
        /// <summary>
        /// ショットとエフェクトのヘッダ。UniqueIDで引くので、0番は使われない。
        /// </summary>
        public static List<PlayerShotHeader> _PlayerShotHeaders = new List<PlayerShotHeader>();
        /// <summary>
        /// Being static, these lists are shared by every Stage instance. The constructor replaces
        /// each one with a fresh list holding a single default header, so UniqueIDs restart at 1
        /// for each stage and every ID equals its header's index.
        /// </summary>
        public static List<EnemyShotHeader> _EnemyShotHeaders = new List<EnemyShotHeader>();
        public static List<EffectHeader> _EffectHeaders = new List<EffectHeader>();

        /// <summary>
        /// ある種類のオブジェクトの、今と次のフレームのレコードと履歴。
        /// </summary>
        private sealed class Records<T> where T : struct, IBlittable
        {
            /// <summary>
            /// Current is the frame that is updated, collided and drawn. Next collects the records
            /// pushed by the AddNext methods for the following frame.
            /// </summary>
            public ArrayBuffer<T> Current = new ArrayBuffer<T>(256);
            public ArrayBuffer<T> Next = new ArrayBuffer<T>(256);
            /// <summary>
            /// History receives Next on each Record. LastID is incremented before it is used, so
            /// the first UniqueID issued is 1.
            /// </summary>
            public readonly HistoryStore<T> History = new HistoryStore<T>();
            public int LastID = 0;

            /// <summary>
            /// Record must run before Flip. Flip clears the buffer that was Current, and after the
            /// swap Next no longer holds the frame, so reversing the order would record the wrong
            /// frame.
            /// </summary>
            public void Record()
            {
                History.AddRange(Next);
                History.EndFrame();
            }

            /// <summary>
            /// Swapping the two buffers reuses their storage. The old Current, once cleared,
            /// becomes the empty Next for the coming frame.
            /// </summary>
            public void Flip()
            {
                ArrayBuffer<T> t = Current;
                Current = Next;
                Next = t;
                Next.Clear();
            }
        }

        /// <summary>
        /// There is one Records per object kind. _histories lists their stores in the same order,
        /// so GetHistory&lt;T&gt; can find each one by type.
        /// </summary>
        private readonly Records<Player> _players = new Records<Player>();
        private readonly Records<PlayerShot> _playerShots = new Records<PlayerShot>();
        private readonly Records<Enemy> _enemies = new Records<Enemy>();
        private readonly Records<EnemyShot> _enemyShots = new Records<EnemyShot>();
        private readonly Records<Effect> _effects = new Records<Effect>();
        private readonly Records<BackGround> _backGrounds = new Records<BackGround>();

        /// <summary>
        /// ショットが初めて記録された真フレーム。UniqueIDで引く。
        /// </summary>
        private readonly List<int> _playerShotBorn = new List<int>();
        /// <summary>
        /// These run parallel to the shot header lists. Index 0 is a -1 placeholder, each
        /// New*ShotID appends -1, and RecordNextFrame replaces -1 with the first true frame the
        /// shot was seen in.
        /// </summary>
        private readonly List<int> _enemyShotBorn = new List<int>();

        /// <summary>
        /// 今の時間軸のステージフレームから真フレームへの対応と、真フレームの次の真フレーム。
        /// </summary>
        private readonly List<int> _stageToTrueFrame = new List<int>();
        /// <summary>
        /// _trueFrameLink is indexed by true frame, and -1 means the timeline ends there.
        /// RecordNextFrame appends one -1 per recorded frame, then points the previous stage
        /// frame's true frame at the new one. ResumeForward truncates _stageToTrueFrame, so that
        /// list always holds a single path.
        /// </summary>
        private readonly List<int> _trueFrameLink = new List<int>();

        /// <summary>
        /// One list per ObjectType value. AddCollisionInfo fills them, and UpdateFrame clears them
        /// every frame.
        /// </summary>
        private readonly List<CollisionInfo>[] _collisions = new List<CollisionInfo>[6];
        /// <summary>
        /// Stored as object so that GetHistory&lt;T&gt; can select a store by its runtime type.
        /// </summary>
        private readonly object[] _histories;

        private readonly int _stageIndex;
        private readonly int _level;
        /// <summary>デモでは再生する、手で遊ぶときは記録するリプレイ</summary>
        private readonly Replay _replay;
        private readonly bool _demo;
        /// <summary>このフレームと前のフレームの入力（GetKeyInputByteのビット）</summary>
        private byte _input, _prevInput;
        /// <summary>
        /// An action's index in this array is its bit in the input byte. GetKeyState depends on
        /// this order. Example: Left and Shot held gives bits 3 and 4, which is 0x18. Any action
        /// not listed here is read from the engine instead.
        /// </summary>
        private static readonly GameActions[] InputBits = {
            GameActions.Up, GameActions.Right, GameActions.Down, GameActions.Left, GameActions.Shot, GameActions.Barrier };
        /// <summary>
        /// This ID is set once in the constructor and does not change. When time resumes, the
        /// abandoned copy of the player gets a new ID rather than this one.
        /// </summary>
        private int _livePlayerID;
        /// <summary>
        /// PlayerDamage sets this flag and nothing clears it. It decides between a no-miss clear
        /// and an ordinary clear.
        /// </summary>
        private bool _playerHit = false;
        /// <summary>
        /// PlayerDamage sets this flag during a player's commit, and AddNextPlayer consumes it to
        /// grant invincibility. UpdateFrame resets it before each player's commit, so the damage
        /// from one player cannot reach another.
        /// </summary>
        private bool _invinciblePending = false;
        /// <summary>時間を逆に進めているか</summary>
        private bool _reversing = false;
        /// <summary>次に記録する真フレームを、今のステージフレームの真フレームからつながない</summary>
        private bool _newTimeline = false;

        /// <summary>ステージ定義</summary>
        public readonly StageDef Data;
        /// <summary>ステージ開始からのフレーム数</summary>
        public int StageFrameCount = 0;
        /// <summary>自機が被弾した敵ショットのUniqueID</summary>
        public int DamagedEnemyShot = 0;
        /// <summary>一番新しい自機ゴーストのUniqueID（いなければ0）</summary>
        public int LastPlayerID = 0;

        /// <summary>得点。背景のレコードにあり、時間を戻すと一緒に戻る</summary>
        private int Score { get { return _backGrounds.Current[0].Score; } }
        /// <summary>
        /// Example: with an interval of 600 at stage frame 1500, LoopCount is 2,
        /// ContinuousLoopCount is 2.5 and Phase is 0.5.
        /// </summary>
        public int LoopCount { get { return StageFrameCount / Data.Step.interval; } }
        public double ContinuousLoopCount { get { return StageFrameCount / (double)Data.Step.interval; } }
        public double Phase { get { return ContinuousLoopCount - LoopCount; } }
        public float DisplayOffset { get { return LoopCount * TextParam.Get<float>("自機.周回ごとのY移動距離"); } }

        /// <summary>
        /// 時間の向きを変えられるフレームの間隔。BGMの反転受付間隔（サンプル数）をフレームにしたもの。
        /// </summary>
        public int ReverseInterval
        {
            // The cast to long keeps the product from overflowing. Example: an interval of 22050
            // samples, 3600 frames and 2646000 total samples gives 22050*3600/2646000 = 30 frames.
            // Max(1, …) keeps the modulo in MainLoop from dividing by zero when the interval is
            // shorter than a frame.
            get { return Math.Max(1, (int)((long)Data.BGM.Sample.interval * Data.TotalFrame / Data.BGM.Sample.total)); }
        }

        /// <summary>
        /// ステージを構築
        /// </summary>
        public Stage(Engine engine)
            : base(engine)
        {
            // In demo mode the replay is loaded and supplies the stage, level and seed. Otherwise
            // the current menu choices are written into a new replay, so a saved replay reproduces
            // the same run.
            _demo = GameHelper.IsDemoMode;
            _replay = _demo ? Replay.Load(GameHelper.GetNextReplayFile()) : new Replay();
            if (!_demo)
            {
                _replay.Stage = Stages.Instance.StageCursor;
                _replay.Level = Stages.Instance.LevelCursor;
            }
            _stageIndex = _replay.Stage;
            _level = _replay.Level;
            GameHelper.InitRandomSeed(_replay.RandomSeed);
            Data = StageDef.Create(Stages.Instance.Index[_stageIndex].dir, _level);

            // Each list starts with a placeholder at index 0. The born lists get a matching -1, so
            // a single UniqueID indexes both the header list and the born list.
            _PlayerShotHeaders = new List<PlayerShotHeader> { new PlayerShotHeader() };
            _EnemyShotHeaders = new List<EnemyShotHeader> { new EnemyShotHeader() };
            _EffectHeaders = new List<EffectHeader> { new EffectHeader() };
            _playerShotBorn.Add(-1);
            _enemyShotBorn.Add(-1);
            _histories = new object[] { _players.History, _playerShots.History, _enemies.History,
                _enemyShots.History, _effects.History, _backGrounds.History };
            for (int i = 0; i < _collisions.Length; i++)
                _collisions[i] = new List<CollisionInfo>();

            // The helpers and dispatchers receive this stage before any CallbackConstruct below
            // runs.
            GameHelper.SetStage(this);
            PlayerShotDispatcher.SetStage(this);
            EnemyShotDispatcher.SetStage(this);
            EffectDispatcher.SetStage(this);
            PlayerDispatcher.RegisterShapes(engine);
            PlayerShotDispatcher.RegisterShapes(engine);
            EnemyDispatcher.RegisterShapes(engine);
            EnemyShotDispatcher.RegisterShapes(engine);
            EffectDispatcher.RegisterShapes(engine);
            BackGroundDispatcher._layer = new DrawLayer(engine);

            // 開始時のオブジェクト：背景、自機、敵
            BackGround bg = new BackGround();
            // The background is added first, so it is record 0. Score and AddScore read and write
            // _backGrounds.Current[0].
            bg.Type = BackGroundType.Default;
            bg.UniqueID = ++_backGrounds.LastID;
            BackGroundDispatcher.CallbackConstruct(ref bg);
            _backGrounds.Next.Add(bg);

            Player player = new Player();
            player.Type = PlayerType.Normal;
            // The first player gets UniqueID 1 and becomes the live player.
            player.UniqueID = _livePlayerID = ++_players.LastID;
            PlayerDispatcher.CallbackConstruct(ref player);
            _players.Next.Add(player);

            // Starting enemies go through AddNextNewEnemy, which gives each one an ID and runs its
            // construct callback.
            foreach (StageDef.ConstructedPattern cp in Data.Constructed)
            {
                Enemy enemy = new Enemy();
                enemy.Type = cp.type;
                enemy.Position = cp.appear;
                enemy.Direction = cp.direction;
                AddNextNewEnemy(ref enemy);
            }
            // This records the starting objects as the first true frame at stage frame 0 and flips
            // them into Current, where the first UpdateFrame reads them.
            RecordNextFrame();
        }

        /// <summary>
        /// 描画ループ
        /// </summary>
        public override IEnumerable<Scene> MainLoop()
        {
            double elapsedTime = 0;
            GameOverReason? reason = null;

            PlayBGM();
            Debugger.Instance.AddMessage(string.Format("Stage start: {0} level {1}", Data.name, _level));

            // If DoEvents returns false, reason stays null. The method then stops BGM and ends
            // without saving the replay or a high score.
            while (reason == null && this.Engine.DoEvents())
            {
                if (!TryWaitForNextTiming(elapsedTime, out elapsedTime) || !Engine.CanRender)
                    continue;
                // ウィンドウがアクティブでなかったら実行しない
                if (Engine.Form.Focused == false)
                {
                    System.Threading.Thread.Sleep(100);
                    continue;
                }

                this.Engine.UpdateDeviceState();
                // Escape and Next are not in InputBits, so these checks read the engine directly,
                // even during a demo.
                if (GetKeyHitState(GameActions.Escape) || (_demo && GetKeyHitState(GameActions.Next)))
                {
                    reason = GameOverReason.Escape;
                    break;
                }

                // When StepFrame returns false, no input is read and no frame is simulated, but
                // the frame is still drawn and yielded.
                if (Debugger.Instance.StepFrame())
                {
                    // _prevInput must be saved before _input is overwritten, or GetKeyHitState
                    // could not detect edges.
                    _prevInput = _input;
                    // A demo reads one byte per frame from the replay. Play writes the same byte
                    // it reads, so the replay feeds GetKeyState exactly as the keys did.
                    _input = _demo ? _replay.ReadFrame() : GetKeyInputByte();
                    if (!_demo)
                        _replay.WriteFrame(_input);
                    // Direction can change only on stage frames that are multiples of
                    // ReverseInterval. Holding Down requests reverse. Example: with an interval of
                    // 30, changes happen at frames 0, 30, 60 and so on. Down is read from _input,
                    // so a replay reverses at the same frames.
                    if (StageFrameCount % ReverseInterval == 0 && GetKeyState(GameActions.Down) != _reversing)
                    {
                        _reversing = !_reversing;
                        // ResumeForward runs before this frame's UpdateFrame, so the truncated
                        // timeline and the abandoned ghost are in place first. PlayBGM runs after
                        // the flag flips, so it picks the track for the new direction.
                        if (!_reversing)
                            ResumeForward();
                        PlayBGM();
                        Debugger.Instance.AddMessage(string.Format("Reverse {0} at {1}", _reversing ? "start" : "end", StageFrameCount));
                    }
                    if (_reversing)
                        ReverseFrame();
                    else
                        UpdateFrame();
                    // When the stage ends, the loop breaks before the debug values update and
                    // before the final frame is drawn.
                    reason = CheckEnd();
                    if (reason != null)
                        break;
                    UpdateDebugValues();
                }

                // Skipping the draw also skips AudioController.MainLoop, because DrawFrame calls
                // it.
                if (!Debugger.Instance.FrameSkip)
                    DrawFrame();
                yield return this;
            }

            GameHelper.SetStage(null);
            AudioController.StopBGM();
            if (reason == null)
                yield break;
            Debugger.Instance.AddMessage(string.Format("Stage end: {0}", reason.Value));
            if (_demo)
            {
                yield return new Title(Engine);
                yield break;
            }
            _replay.Save(GameHelper.GetNextReplayFile());
            // A clear with no PlayerDamage call gives NoMissCleared, and a clear after any damage
            // gives Cleared. Failed, MemoryLimit and Escape all give Failed. Escape also saves the
            // replay and updates the high score.
            ClearState state = reason == GameOverReason.Clear ?
                (_playerHit ? ClearState.Cleared : ClearState.NoMissCleared) : ClearState.Failed;
            HighScore.Instance.Update(Stages.Instance.Index[_stageIndex].name, _level, Score, Data.MaxScore, state);
            yield return new GameOver(Engine, reason.Value);
        }

        /// <summary>
        /// 1フレーム分の更新、当り判定、確定、記録を行う。
        /// </summary>
        private void UpdateFrame()
        {
            // 周回の始めに、それまでの周回を再生するゴーストを出す
            if (StageFrameCount > 0 && StageFrameCount % Data.Step.interval == 0)
                GameHelper.AddNewGhostPlayer(_livePlayerID, StageFrameCount);

            // Every kind updates against Current before any collision shape is gathered. The
            // background loop indexes _buffer directly so that the callback's by-reference changes
            // stay in Current.
            _players.Current.ForEach(PlayerDispatcher.CallbackUpdate);
            _playerShots.Current.ForEach(PlayerShotDispatcher.CallbackUpdate);
            _enemies.Current.ForEach(EnemyDispatcher.CallbackUpdate);
            _enemyShots.Current.ForEach(EnemyShotDispatcher.CallbackUpdate);
            _effects.Current.ForEach(EffectDispatcher.CallbackUpdate);
            for (int i = 0; i < _backGrounds.Current.Length; i++)
                BackGroundDispatcher.CallbackUpdate(ref _backGrounds.Current._buffer[i]);

            // The lists are cleared so that only shapes gathered this frame take part in Collide.
            // No shapes are gathered for backgrounds or effects.
            foreach (List<CollisionInfo> list in _collisions)
                list.Clear();
            _players.Current.ForEach(PlayerDispatcher.CallbackSetCollision);
            _playerShots.Current.ForEach(PlayerShotDispatcher.CallbackSetCollision);
            _enemies.Current.ForEach(EnemyDispatcher.CallbackSetCollision);
            _enemyShots.Current.ForEach(EnemyShotDispatcher.CallbackSetCollision);
            // Collide writes Damage and Attack into Current before the commit callbacks run, so
            // each commit sees that frame's hits.
            Collide();

            // _invinciblePending is reset before each player's commit, so only a player that calls
            // PlayerDamage in its own commit receives invincibility on its next record.
            foreach (Player p in _players.Current)
            {
                _invinciblePending = false;
                PlayerDispatcher.CallbackCommit(p);
            }
            foreach (PlayerShot s in _playerShots.Current)
            {
                // History.Add puts the spent shot into the true frame the store is building, which
                // RecordNextFrame then closes together with Next.
                PlayerShotDispatcher.CallbackCommit(s);
                // 当たって消えたショットも次の真フレームに記録し、ゴーストが当たった所までたどれるようにする
                if (s.Attack == 0)
                    _playerShots.History.Add(s);
            }
            foreach (Enemy e in _enemies.Current)
                EnemyDispatcher.CallbackCommit(e);
            foreach (EnemyShot s in _enemyShots.Current)
                EnemyShotDispatcher.CallbackCommit(s);
            foreach (Effect e in _effects.Current)
                EffectDispatcher.CallbackCommit(e);
            foreach (BackGround b in _backGrounds.Current)
                BackGroundDispatcher.CallbackCommit(b);

            RecordNextFrame();
        }

        /// <summary>
        /// 次のフレームを真フレームとして記録し、今のフレームにする。
        /// </summary>
        private void RecordNextFrame()
        {
            // This value is read before any Record, so it is the true frame about to be closed.
            // The player store serves as the clock, and every Records ends one frame per call, so
            // all six stores advance together.
            int trueFrame = _players.History.CurrentTrueFrame;
            // Only -1 is replaced, so each shot keeps the first true frame it appeared in Next.
            // Spent shots that were added straight to History are not in Next and do not change
            // this value.
            foreach (PlayerShot s in _playerShots.Next)
                if (_playerShotBorn[s.UniqueID] < 0) _playerShotBorn[s.UniqueID] = trueFrame;
            foreach (EnemyShot s in _enemyShots.Next)
                if (_enemyShotBorn[s.UniqueID] < 0) _enemyShotBorn[s.UniqueID] = trueFrame;

            _players.Record();
            _playerShots.Record();
            _enemies.Record();
            _enemyShots.Record();
            _effects.Record();
            _backGrounds.Record();
            _players.Flip();
            _playerShots.Flip();
            _enemies.Flip();
            _enemyShots.Flip();
            _effects.Flip();
            _backGrounds.Flip();

            // After ResumeForward, the resumed stage frame's true frame keeps its old link.
            // Example: if the timeline ran through true frame 100 and resumed at true frame 40,
            // link[40] still points to 41, so the old path 40→41→…→100 remains for ghosts to
            // follow. The new record gets no incoming link.
            if (_stageToTrueFrame.Count > 0 && !_newTimeline)
                _trueFrameLink[_stageToTrueFrame[_stageToTrueFrame.Count - 1]] = trueFrame;
            _newTimeline = false;
            _trueFrameLink.Add(-1);
            // StageFrameCount is set to the count before the append, so it equals the index of the
            // entry just added.
            StageFrameCount = _stageToTrueFrame.Count;
            _stageToTrueFrame.Add(trueFrame);
        }

        /// <summary>
        /// 時間を1フレーム戻す。生きている自機だけが自分で動き、ほかは記録どおりに戻る。
        /// </summary>
        private void ReverseFrame()
        {
            // The clamp keeps reversing at stage frame 0 restoring frame 0 over and over. Reverse
            // frames do not call RecordNextFrame, so History does not grow while reversing.
            StageFrameCount = Math.Max(0, StageFrameCount - 1);
            int trueFrame = _stageToTrueFrame[StageFrameCount];
            // The live player updates itself with InReverse set before the world is restored. Its
            // record then replaces the restored copy with the same ID. If that ID is missing from
            // the restored frame, the update is dropped.
            Player live = GetPlayer(-1);
            live.InReverse = true;
            PlayerDispatcher.CallbackUpdate(ref live, 0);
            Restore(_players, trueFrame);
            for (int i = 0; i < _players.Current.Length; i++)
                if (_players.Current[i].UniqueID == _livePlayerID)
                    _players.Current[i] = live;
            Restore(_playerShots, trueFrame);
            Restore(_enemies, trueFrame);
            Restore(_enemyShots, trueFrame);
            Restore(_effects, trueFrame);
            Restore(_backGrounds, trueFrame);
        }

        private static void Restore<T>(Records<T> records, int trueFrame) where T : struct, IBlittable
        {
            // Current is replaced wholesale by the recorded objects of that true frame.
            records.Current.Clear();
            records.Current.AddRange(records.History.GetObjectsArray(trueFrame));
        }

        /// <summary>
        /// 時間が再び進み出す。戻した先の真フレームTの世界が記録の続きを再生し、置いていかれた
        /// 自機はその時間軸をたどるゴーストになる。新しい時間軸はこのステージフレームの後に記録される。
        /// </summary>
        private void ResumeForward()
        {
            // Stage frames after the current one are cut off. Example: at StageFrameCount 40 with
            // 101 entries, RemoveRange(41, 60) leaves 41 entries, and the next record becomes
            // stage frame 41.
            int trueFrame = _stageToTrueFrame[StageFrameCount];
            _stageToTrueFrame.RemoveRange(StageFrameCount + 1, _stageToTrueFrame.Count - StageFrameCount - 1);
            _newTimeline = true;

            for (int i = 0; i < _players.Current.Length; i++)
                if (_players.Current[i].UniqueID == _livePlayerID)
                    _players.Current._buffer[i].InReverse = false;
            // The live player's recorded state at this true frame is copied as a ghost with a new
            // ID. It targets the live ID with an absolute offset of trueFrame, so it replays the
            // old timeline from there by following the links. LastPlayerID is updated to this
            // ghost.
            Player abandoned;
            if (_players.History.TryGetObject(out abandoned, trueFrame, _livePlayerID))
            {
                abandoned.UniqueID = LastPlayerID = ++_players.LastID;
                abandoned.GhostTargetID = _livePlayerID;
                abandoned.GhostOffsetAbsolute = true;
                abandoned.GhostOffset = trueFrame;
                _players.Current.Add(abandoned);
            }
            // Non-ghost enemies, enemy shots and effects are pinned to this true frame with an
            // absolute offset. Players and player shots are not marked here.
            for (int i = 0; i < _enemies.Current.Length; i++)
                if (!_enemies.Current[i].IsGhost)
                {
                    _enemies.Current._buffer[i].GhostOffsetAbsolute = true;
                    _enemies.Current._buffer[i].GhostOffset = trueFrame;
                }
            for (int i = 0; i < _enemyShots.Current.Length; i++)
                if (!_enemyShots.Current[i].IsGhost)
                {
                    _enemyShots.Current._buffer[i].GhostOffsetAbsolute = true;
                    _enemyShots.Current._buffer[i].GhostOffset = trueFrame;
                }
            for (int i = 0; i < _effects.Current.Length; i++)
                if (!_effects.Current[i].IsGhost)
                {
                    _effects.Current._buffer[i].GhostOffsetAbsolute = true;
                    _effects.Current._buffer[i].GhostOffset = trueFrame;
                }
        }

        /// <summary>
        /// 時間の向きに合ったBGMを、今のステージフレームに合った位置から鳴らす。
        /// Sample.initialが0でなければ通常と反転の曲が入れ替わる。
        /// </summary>
        private void PlayBGM()
        {
            StageDef.BGMInfo._Sample sample = Data.BGM.Sample;
            // Example: 3600 total frames and 2646000 samples at frame 900 give position 661500.
            // When reversing, playback starts at 2646000 - 661500 = 1984500.
            int position = (int)((long)StageFrameCount * sample.total / Data.TotalFrame);
            // This acts as an XOR. Example: with _reversing false and initial nonzero, reverse is
            // true, so the "_REV" track plays during forward time.
            bool reverse = _reversing != (sample.initial != 0);
            string name = reverse ? Data.name + "_REV" : Data.name;
            AudioController.SetBGMstartPosition(name, _reversing ? sample.total - position : position);
            AudioController.PlayBGM(name);
        }

        private GameOverReason? CheckEnd()
        {
            // The checks run in order, so a clear takes priority over a lost life and over the
            // memory limit.
            if (LoopCount >= Data.Step.total)
                return GameOverReason.Clear;
            // GetPlayer returns a default Player, whose Life is 0, when the live ID is absent.
            // That case also counts as Failed.
            if (GetPlayer(-1).Life <= 0)
                return GameOverReason.Failed;
            // Only forward frames record, so only forward play moves the stage toward this limit.
            if (_players.History.CurrentTrueFrame >= Data.Limit)
                return GameOverReason.MemoryLimit;
            return null;
        }

        private void DrawFrame()
        {
            Engine.Clear(new ColorValue(0.0f, 0.0f, 0.0f, 1.0f));
            Engine.BeginScene();

            // The background layer is drawn and cleared before the enemies. Each later
            // dispatcher's Draw follows the previous one: enemies, player shots, players, enemy
            // shots, then effects.
            foreach (BackGround b in _backGrounds.Current)
                BackGroundDispatcher.CallbackDraw(b);
            BackGroundDispatcher._layer.Draw();
            BackGroundDispatcher._layer.Clear();

            foreach (Enemy e in _enemies.Current)
            {
                EnemyDispatcher.CallbackDraw(e);
                EnemyDispatcher.CallbackDrawInfo(e);
            }
            EnemyDispatcher.Draw();
            foreach (PlayerShot s in _playerShots.Current)
                PlayerShotDispatcher.CallbackDraw(s);
            PlayerShotDispatcher.Draw();
            foreach (Player p in _players.Current)
                PlayerDispatcher.CallbackDraw(p);
            PlayerDispatcher.Draw();
            foreach (EnemyShot s in _enemyShots.Current)
                EnemyShotDispatcher.CallbackDraw(s);
            EnemyShotDispatcher.Draw();
            foreach (Effect e in _effects.Current)
                EffectDispatcher.CallbackDraw(e);
            EffectDispatcher.Draw();

            if (Debugger.Instance.ShowCollisions)
                DrawCollisions();
            Debugger.Instance.Draw();
            Engine.DrawScreenBlank(new ColorValue(0.0f, 0.0f, 0.0f, 1.0f));
            Engine.EndScene();
            AudioController.MainLoop();
            Engine.Present();
        }

        #region 入力とデバッグ

        /// <summary>
        /// 移動・ショット・バリアはこのフレームの入力バイトから、NextとEscapeはエンジンから読む。
        /// </summary>
        public new bool GetKeyState(GameActions action)
        {
            // Declared new, so this version applies only when called through a Stage reference.
            // Example: Shot is index 4, so it tests mask 0x10. Escape is not listed, so it returns
            // the engine state.
            int bit = Array.IndexOf(InputBits, action);
            return bit < 0 ? base.GetKeyState(action) : (_input & (1 << bit)) != 0;
        }

        /// <summary>
        /// 入力バイトでは、このフレームで立ち前のフレームで立っていないビットが押された瞬間。
        /// </summary>
        public new bool GetKeyHitState(GameActions action)
        {
            int bit = Array.IndexOf(InputBits, action);
            // Example: a previous byte of 0x10 and a current byte of 0x11 give _input &
            // ~_prevInput = 0x01. Up is a hit, and the held Shot is not.
            return bit < 0 ? base.GetKeyHitState(action) : (_input & ~_prevInput & (1 << bit)) != 0;
        }

        private void UpdateDebugValues()
        {
            Debugger d = Debugger.Instance;
            d.UpdateValue("StageFrame", StageFrameCount);
            d.UpdateValue("Lap", LoopCount);
            d.UpdateValue("Phase", (float)Phase);
            d.UpdateValue("Score", Score);
            d.UpdateValue("Players", _players.Current.Length);
            d.UpdateValue("PlayerShots", _playerShots.Current.Length);
            d.UpdateValue("Enemies", _enemies.Current.Length);
            d.UpdateValue("EnemyShots", _enemyShots.Current.Length);
            d.UpdateValue("Effects", _effects.Current.Length);
            d.UpdateValue("BackGrounds", _backGrounds.Current.Length);
        }

        /// <summary>
        /// このフレームの当り判定の形を、画面の位置にずらしてデバッガのレイヤーに描く。
        /// </summary>
        private void DrawCollisions()
        {
            DrawHelper dh = DrawHelper.Instance;
            DrawLayer layer = Debugger.Instance.DrawLayer;
            ColorValue color = new ColorValue(1.0f, 0.0f, 1.0f, 1.0f);
            // Shapes are shifted by DisplayOffset in Y, in the same way as the drawn objects.
            Vector2 offset = new Vector2(0, DisplayOffset);
            foreach (List<CollisionInfo> list in _collisions)
                foreach (CollisionInfo info in list)
                    switch (info.Type)
                    {
                        case CollisionShapeType.Dot:
                            // A dot is drawn as a 4-sided polygon of radius 2, and a circle as a
                            // 16-sided one.
                            dh.DrawRegularPolygon(new DrawRegularPolygonInfo(info.Dot.Center + offset, 2, 4, 0, color), layer);
                            break;
                        case CollisionShapeType.Circle:
                            dh.DrawRegularPolygon(new DrawRegularPolygonInfo(info.Circle.Center + offset, info.Circle.Radius, 16, 0, color), layer);
                            break;
                        case CollisionShapeType.Rect:
                            DrawRotatedRectangle(info.Rect, offset, color, layer);
                            break;
                    }
        }

        private static void DrawRotatedRectangle(RectInfo rect, Vector2 offset, ColorValue color, DrawLayer layer)
        {
            // The matrix scales the ±1 unit square by the half extents, rotates it, and moves it
            // to center plus offset. Example: width 20 and height 10 put the corners at (±10, ±5)
            // before rotation.
            Matrix m = Matrix.Transformation2D(Vector2.Empty, 0, new Vector2(rect.Rectangle.Width * 0.5f, rect.Rectangle.Height * 0.5f),
                Vector2.Empty, rect.Rotation, rect.Center + offset);
            Vector2[] corners = { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(1, 1), new Vector2(-1, 1) };
            for (int i = 0; i < 4; i++)
                DrawHelper.Instance.DrawLine(layer, Vector2.TransformCoordinate(corners[i], m),
                    Vector2.TransformCoordinate(corners[(i + 1) % 4], m), color);
        }

        #endregion

        #region 当り判定

        public void AddCollisionInfo(ObjectType type, ref CollisionInfo info)
        {
            // type indexes _collisions, so its value must be below 6.
            _collisions[(int)type].Add(info);
        }

        /// <summary>
        /// 集めた当り判定の組を調べ、一組につき1フレーム1回だけ当てる。結果は今のレコードに書く。
        /// </summary>
        private void Collide()
        {
            // The set is new on each call, so a pair can hit once per frame. A shape list with
            // several entries for one ObjectIndex still hits a given target only once.
            HashSet<long> hit = new HashSet<long>();
            int damageTime = TextParam.Get<int>("敵.体力ゲージ表示減衰時間");

            // Spent shots and dead enemies are skipped, and damage accumulates on the enemy. A
            // NormalShot is spent by its first hit. Other types keep their Attack and can go on to
            // hit other enemies.
            foreach (CollisionInfo s in _collisions[(int)ObjectType.PlayerShot])
                foreach (CollisionInfo e in _collisions[(int)ObjectType.Enemy])
                {
                    PlayerShot[] shots = _playerShots.Current._buffer;
                    Enemy[] enemies = _enemies.Current._buffer;
                    if (shots[s.ObjectIndex].Attack == 0 || enemies[e.ObjectIndex].Life <= 0
                        || !Hit(hit, 0, s, e))
                        continue;
                    enemies[e.ObjectIndex].Damage += shots[s.ObjectIndex].Attack;
                    enemies[e.ObjectIndex].DamageTime = damageTime;
                    if (_PlayerShotHeaders[shots[s.ObjectIndex].UniqueID].Type == PlayerShotType.NormalShot)
                        shots[s.ObjectIndex].Attack = 0;
                }

            // Only non-NormalShot shots cancel enemy shots. The subtraction is done in int and
            // then clamped. Example: 300 against 120 leaves 180, and 100 against 250 leaves 0. The
            // enemy shot is spent either way.
            foreach (CollisionInfo s in _collisions[(int)ObjectType.PlayerShot])
                foreach (CollisionInfo e in _collisions[(int)ObjectType.EnemyShot])
                {
                    PlayerShot[] shots = _playerShots.Current._buffer;
                    EnemyShot[] enemyShots = _enemyShots.Current._buffer;
                    if (_PlayerShotHeaders[shots[s.ObjectIndex].UniqueID].Type == PlayerShotType.NormalShot
                        || shots[s.ObjectIndex].Attack == 0 || enemyShots[e.ObjectIndex].Attack == 0
                        || !Hit(hit, 1, s, e))
                        continue;
                    shots[s.ObjectIndex].Attack = (ushort)Math.Max(0, shots[s.ObjectIndex].Attack - enemyShots[e.ObjectIndex].Attack);
                    enemyShots[e.ObjectIndex].Attack = 0;
                }

            // Ghosts with a relative offset cannot be hit. The live player and ghosts with an
            // absolute offset can. Example: Attack 150 adds 1.5 Damage. DamagedEnemyShot keeps the
            // last shot that hit.
            foreach (CollisionInfo e in _collisions[(int)ObjectType.EnemyShot])
                foreach (CollisionInfo p in _collisions[(int)ObjectType.Player])
                {
                    EnemyShot[] enemyShots = _enemyShots.Current._buffer;
                    Player[] players = _players.Current._buffer;
                    if (enemyShots[e.ObjectIndex].Attack == 0
                        || (players[p.ObjectIndex].IsGhost && !players[p.ObjectIndex].GhostOffsetAbsolute)
                        || !Hit(hit, 2, e, p))
                        continue;
                    players[p.ObjectIndex].Damage += enemyShots[e.ObjectIndex].Attack / 100f;
                    DamagedEnemyShot = enemyShots[e.ObjectIndex].UniqueID;
                    enemyShots[e.ObjectIndex].Attack = 0;
                }
        }

        /// <summary>
        /// 組(kind, a, b)がこのフレームでまだ当たっておらず、形が重なっていればtrue。
        /// </summary>
        private static bool Hit(HashSet<long> hit, int kind, CollisionInfo a, CollisionInfo b)
        {
            // Kind sits in bits 48 and up, a in bits 24–47 and b in bits 0–23. Keys stay distinct
            // while indices are below 2^24. Example: kind 2, a 3, b 5 gives (2<<48)|(3<<24)|5.
            long key = ((long)kind << 48) | ((long)a.ObjectIndex << 24) | (long)b.ObjectIndex;
            // The set is checked first, so pairs that have already hit skip the geometry test.
            if (hit.Contains(key) || !a.Intersects(ref b))
                return false;
            hit.Add(key);
            return true;
        }

        #endregion

        #region 得点・自機

        public bool AddScore(int score, float ratio)
        {
            // Because the score lives in background record 0, it is committed, recorded and
            // restored along with that record. The cast truncates: 150 at a ratio of 0.5 gives 75,
            // and 99 at 0.01 gives 0.
            _backGrounds.Current._buffer[0].Score += (int)(score * ratio);
            return true;
        }

        public int GetMaxScore()
        {
            return Data.MaxScore;
        }

        public bool PlayerDamage()
        {
            // _playerHit persists for the whole stage. _invinciblePending affects only the next
            // AddNextPlayer.
            _playerHit = true;
            _invinciblePending = true;
            return true;
        }

        /// <summary>
        /// -1なら生きている自機、それ以外はそのUniqueIDの自機の今のレコード（いなければ既定値）。
        /// </summary>
        public Player GetPlayer(int playerID)
        {
            // When no record has the ID, the result is an all-default Player.
            int id = playerID == -1 ? _livePlayerID : playerID;
            foreach (Player p in _players.Current)
                if (p.UniqueID == id)
                    return p;
            return new Player();
        }

        #endregion

        #region 次のフレームへ

        public void AddNextPlayer(ref Player o)
        {
            // Only the first player record pushed after the damage gets invincibility, because the
            // flag is cleared here.
            if (_invinciblePending)
            {
                o.Invincible = TextParam.Get<int>("自機.無敵時間");
                _invinciblePending = false;
            }
            _players.Next.Add(o);
        }

        public void AddNextGhostPlayer(ref Player o)
        {
            // Ghost players take the same path, so they also receive a pending invincibility.
            AddNextPlayer(ref o);
        }

        /// <summary>
        /// These keep the record's existing UniqueID. They carry an object forward into the next
        /// frame.
        /// </summary>
        public void AddNextPlayerShot(ref PlayerShot o) { _playerShots.Next.Add(o); }
        public void AddNextGhostPlayerShot(ref PlayerShot o) { _playerShots.Next.Add(o); }
        public void AddNextEnemy(ref Enemy o) { _enemies.Next.Add(o); }
        public void AddNextGhostEnemy(ref Enemy o) { _enemies.Next.Add(o); }
        public void AddNextEnemyShot(ref EnemyShot o) { _enemyShots.Next.Add(o); }
        public void AddNextGhostEnemyShot(ref EnemyShot o) { _enemyShots.Next.Add(o); }
        public void AddNextEffect(ref Effect o) { _effects.Next.Add(o); }
        public void AddNextGhostEffect(ref Effect o) { _effects.Next.Add(o); }
        public void AddNextBackGround(ref BackGround o) { _backGrounds.Next.Add(o); }

        public void AddNextNewEnemy(ref Enemy o)
        {
            // A new object gets its ID and construct callback here. AddNextNewGhostEnemy below
            // skips the callback because it copies a recorded enemy.
            o.UniqueID = ++_enemies.LastID;
            EnemyDispatcher.CallbackConstruct(ref o);
            _enemies.Next.Add(o);
        }

        public void AddNextNewGhostEnemy(ref Enemy o)
        {
            o.UniqueID = ++_enemies.LastID;
            _enemies.Next.Add(o);
        }

        public void AddNextNewGhostPlayer(ref Player o)
        {
            // Every new ghost player also becomes LastPlayerID.
            o.UniqueID = LastPlayerID = ++_players.LastID;
            _players.Next.Add(o);
        }

        public void AddNextNewPlayerShot(PlayerShotType type, Vector2 position, Vector2 velocity, ushort attack, int playerID)
        {
            PlayerShot s = new PlayerShot();
            // The header exists before CallbackConstruct runs. The shot's ID is its header index.
            s.UniqueID = NewPlayerShotID(type, playerID);
            s.Position = position;
            s.Velocity = velocity;
            s.Attack = attack;
            PlayerShotDispatcher.CallbackConstruct(ref s);
            _playerShots.Next.Add(s);
        }

        public void AddNextNewEnemyShot(EnemyShotType type, Vector2 position, float direction, float speed, ushort attack, int parentID)
        {
            EnemyShot s = new EnemyShot();
            s.UniqueID = NewEnemyShotID(type, parentID);
            s.Position = position;
            s.Direction = direction;
            s.Speed = speed;
            s.Attack = attack;
            EnemyShotDispatcher.CallbackConstruct(ref s);
            _enemyShots.Next.Add(s);
        }

        public void AddNextNewEffect(EffectType type, ref Effect o)
        {
            EffectHeader header = new EffectHeader();
            // The ID equals the header's index, as with shots. Effects keep no born list.
            o.UniqueID = header.UniqueID = _EffectHeaders.Count;
            header.Type = type;
            _EffectHeaders.Add(header);
            EffectDispatcher.CallbackConstruct(ref o);
            _effects.Next.Add(o);
        }

        private int NewPlayerShotID(PlayerShotType type, int parentID)
        {
            PlayerShotHeader header = new PlayerShotHeader();
            // The header's index becomes the ID. A -1 born entry is appended in step, so both
            // lists stay aligned.
            header.UniqueID = _PlayerShotHeaders.Count;
            header.ParentID = parentID;
            header.Type = type;
            _PlayerShotHeaders.Add(header);
            _playerShotBorn.Add(-1);
            return header.UniqueID;
        }

        private int NewEnemyShotID(EnemyShotType type, int parentID)
        {
            EnemyShotHeader header = new EnemyShotHeader();
            header.UniqueID = _EnemyShotHeaders.Count;
            header.ParentID = parentID;
            header.Type = type;
            _EnemyShotHeaders.Add(header);
            _enemyShotBorn.Add(-1);
            return header.UniqueID;
        }

        #endregion

        #region 履歴とゴースト

        private HistoryStore<T> GetHistory<T>() where T : struct, IBlittable
        {
            // This is a linear search over the six stores. A type with no store throws
            // ArgumentException carrying the type's name.
            foreach (object store in _histories)
                if (store is HistoryStore<T>)
                    return (HistoryStore<T>)store;
            throw new ArgumentException(typeof(T).Name);
        }

        /// <summary>
        /// 今の時間軸のステージフレームの真フレーム。記録の範囲外なら-1。
        /// </summary>
        private int StageToTrueFrame(int stageFrame)
        {
            if (stageFrame < 0 || stageFrame >= _stageToTrueFrame.Count)
                return -1;
            return _stageToTrueFrame[stageFrame];
        }

        /// <summary>
        /// The stage-frame form follows only the current timeline. The true-frame form can also
        /// reach frames on abandoned timelines.
        /// </summary>
        public bool QueryObjectInfoInStageFrame<T>(out T info, int id, int stageFrame) where T : struct, IBlittable
        {
            return QueryObjectInfoInTrueFrame(out info, id, StageToTrueFrame(stageFrame));
        }

        public bool QueryObjectInfoInTrueFrame<T>(out T info, int id, int trueFrame) where T : struct, IBlittable
        {
            return GetHistory<T>().TryGetObject(out info, trueFrame, id);
        }

        /// <summary>
        /// その真フレームの時間軸で次に来る真フレーム。時間軸の終わりではfalse。
        /// </summary>
        public bool QueryTrueFrameLink(int trueFrame, out int next)
        {
            // An out-of-range frame and the end of a timeline both give -1.
            next = trueFrame >= 0 && trueFrame < _trueFrameLink.Count ? _trueFrameLink[trueFrame] : -1;
            return next >= 0;
        }

        public void AddNewGhostEnemyIfExist(int frameOffset)
        {
            // The offset is counted in stage frames back along the current timeline. Example: at
            // StageFrameCount 1200 with offset 600, stage frame 600 is copied. Each enemy recorded
            // there becomes a ghost with a new ID that targets the original.
            int trueFrame = StageToTrueFrame(StageFrameCount - frameOffset);
            foreach (Enemy e in _enemies.History.GetObjectsArray(trueFrame))
            {
                Enemy ghost = e;
                ghost.GhostTargetID = e.UniqueID;
                ghost.GhostOffset = frameOffset;
                ghost.GhostOffsetAbsolute = false;
                AddNextNewGhostEnemy(ref ghost);
            }
        }

        /// <summary>
        /// Only shots first recorded at that true frame and fired by targetPlayerID are copied.
        /// Each gets a new header under newParentID and is added to Next without a construct
        /// callback.
        /// </summary>
        public void AddNewGhostPlayerShotIfExist(int targetPlayerID, bool frameAbsolute, int frameOffset, int newParentID)
        {
            int trueFrame = frameAbsolute ? frameOffset : StageToTrueFrame(StageFrameCount - frameOffset);
            foreach (PlayerShot s in _playerShots.History.GetObjectsArray(trueFrame))
            {
                if (_playerShotBorn[s.UniqueID] != trueFrame || _PlayerShotHeaders[s.UniqueID].ParentID != targetPlayerID)
                    continue;
                PlayerShot ghost = s;
                ghost.UniqueID = NewPlayerShotID(_PlayerShotHeaders[s.UniqueID].Type, newParentID);
                ghost.GhostTargetID = s.UniqueID;
                ghost.GhostOffset = frameOffset;
                ghost.GhostOffsetAbsolute = frameAbsolute;
                ghost.IsFromGhost = true;
                _playerShots.Next.Add(ghost);
            }
        }

        public void AddNewGhostEnemyShotIfExist(int targetEnemyID, int frameOffset, int newParentID)
        {
            // Each shot the target enemy fired at that frame becomes a ghost with a new header,
            // parented to newParentID, with a relative offset.
            foreach (EnemyShot s in FiredEnemyShots(targetEnemyID, false, frameOffset))
            {
                EnemyShot ghost = s;
                ghost.UniqueID = NewEnemyShotID(_EnemyShotHeaders[s.UniqueID].Type, newParentID);
                ghost.GhostTargetID = s.UniqueID;
                ghost.GhostOffset = frameOffset;
                ghost.GhostOffsetAbsolute = false;
                _enemyShots.Next.Add(ghost);
            }
        }

        public void AddNextNewEnemyShotIfExist(int targetEnemyID, bool frameAbsolute, int frameOffset, int newParentID)
        {
            // These are real new shots: they get a fresh header and run the construct callback,
            // and they keep no GhostTargetID link to the shot they were copied from.
            foreach (EnemyShot s in FiredEnemyShots(targetEnemyID, frameAbsolute, frameOffset))
                AddNextNewEnemyShot(_EnemyShotHeaders[s.UniqueID].Type, s.Position, s.Direction, s.Speed, s.Attack, newParentID);
        }

        /// <summary>
        /// 敵がそのフレームに撃った（そのフレームで初めて記録された）敵ショット。
        /// </summary>
        private List<EnemyShot> FiredEnemyShots(int targetEnemyID, bool frameAbsolute, int frameOffset)
        {
            // A shot counts as fired at a frame only if its born frame equals that true frame and
            // its header parent is the target enemy.
            int trueFrame = frameAbsolute ? frameOffset : StageToTrueFrame(StageFrameCount - frameOffset);
            return _enemyShots.History.GetObjectsArray(trueFrame).FindAll(s =>
                _enemyShotBorn[s.UniqueID] == trueFrame && _EnemyShotHeaders[s.UniqueID].ParentID == targetEnemyID);
        }

        #endregion
    }
}
