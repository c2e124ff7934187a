using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Dorrilin.Historica;
using Dorrilin.audio;
using Dorrilin.orzEngine;
using Xunit;

namespace Dorrilin.Tests
{
    /// <summary>The game's one-time set-up, as Game.Play does it.</summary>
    internal static class GameData
    {
        private static bool _loaded;

        public static void Load()
        {
            if (_loaded) return;
            TextParam.Read();
            _loaded = true;
        }

        /// <summary>
        /// Runs body inside an engine prepared as Game.Play prepares it. A shape keeps the renderer
        /// of the first engine it met, so once a stage has been built (and with it the dispatchers)
        /// the shapes are let go of the last test's engine.
        /// </summary>
        public static void Run(Action<Engine> body)
        {
            Load();
            if (Stage._PlayerShotHeaders.Count > 0)
            {
                var caches = new[] { PlayerDispatcher.ShapeCache, PlayerShotDispatcher.ShapeCache,
                    EnemyDispatcher.ShapeCache, EnemyShotDispatcher.ShapeCache, EffectDispatcher.ShapeCache };
                var renderer = typeof(Shape).GetField("_renderer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                foreach (var cache in caches)
                    foreach (Shape s in cache.Values)
                        renderer.SetValue(s, null);
            }
            Engine.Run(engine =>
            {
                Settings.Instance.UpdateInputMappings(engine);
                Debugger.Instance.Init(engine);
                body(engine);
            }, true, ScreenRotateMode.Direct);
        }

        /// <summary>Selects the test stage (tests/Dorrilin.Tests/testdata) under a fresh name at the given level.</summary>
        public static string SelectTestStage(int level, string dir = "testdata")
        {
            string name = "TEST" + Guid.NewGuid().ToString("N");
            Stages.Instance.Index.Add(new Stages.Stage { name = name, dir = dir, basic = true, senior = true, advanced = true });
            Stages.Instance.StageCursor = Stages.Instance.Index.Count - 1;
            Stages.Instance.LevelCursor = level;
            return name;
        }

        /// <summary>The stage's score, which is kept in the background's record of this frame.</summary>
        public static int Score(Stage stage)
        {
            BackGround record;
            Assert.True(stage.QueryObjectInfoInStageFrame(out record, 1, stage.StageFrameCount));
            return record.Score;
        }

        /// <summary>Runs one frame of the scene's loop and returns the scene it yielded.</summary>
        public static Scene Step(IEnumerator<Scene> loop)
        {
            Assert.True(loop.MoveNext());
            return loop.Current;
        }
    }

    public class StageTests
    {
        [Fact]
        public void TitleStartsTheStageWhichClearsScoresAndReturnsToTheTitle()
        {
            string name = GameData.SelectTestStage(0);
            GameData.Run(engine =>
            {
                IEnumerator<Scene> title = new Title(engine).MainLoop().GetEnumerator();
                GameData.Step(title);
                EngineTests.Key(engine, Keys.C, true);
                Stage stage = Assert.IsType<Stage>(GameData.Step(title));
                EngineTests.Key(engine, Keys.C, false);

                IEnumerator<Scene> loop = stage.MainLoop().GetEnumerator();
                EngineTests.Key(engine, Keys.X, true);
                double killPhase = -1;
                Scene next = stage;
                while (next == stage)
                {
                    double phase = stage.Phase;
                    next = GameData.Step(loop);
                    Enemy enemy;
                    // A destroyed enemy is dropped from the stage.
                    if (killPhase < 0 && !stage.QueryObjectInfoInStageFrame(out enemy, 1, stage.StageFrameCount))
                        killPhase = phase;
                }
                EngineTests.Key(engine, Keys.X, false);

                // The enemy fell to the shots after the first quarter of the lap, so its 200 points were cut.
                Assert.InRange(killPhase, 0.25, 1.0);
                int score = (int)(200 * (1f - ((float)killPhase - 0.25f) * 2 / 3));
                Assert.Equal(2 * 90, stage.StageFrameCount);
                Assert.Equal(score, HighScore.Instance.Get(name, 0));
                Assert.Equal(ClearState.NoMissCleared, HighScore.Instance.GetState(name, 0));
                Assert.Equal(200, GameHelper.GetMaxScore());
                BackGround background;
                Assert.True(stage.QueryObjectInfoInStageFrame(out background, 1, 0));
                // The background's Construct set up its record.
                Assert.Equal(-1, background.DamagedEnemy);

                IEnumerator<Scene> gameOver = Assert.IsType<GameOver>(next).MainLoop().GetEnumerator();
                GameData.Step(gameOver);
                EngineTests.Key(engine, Keys.C, true);
                Assert.IsType<Title>(GameData.Step(gameOver));
            });
        }

        [Fact]
        public void EnemyShotDamagesThePlayerWhoThenBlinks()
        {
            string name = GameData.SelectTestStage(1);
            GameData.Run(engine =>
            {
                Stage stage = new Stage(engine);
                IEnumerator<Scene> loop = stage.MainLoop().GetEnumerator();
                while (stage.GetPlayer(-1).Life == 1.0f && stage.StageFrameCount < 90)
                    GameData.Step(loop);
                Player player = stage.GetPlayer(-1);
                // One shot of attack 10 takes a tenth of the life and leaves the player invincible.
                Assert.Equal(0.9f, player.Life, 4);
                Assert.Equal(TextParam.Get<int>("自機.無敵時間"), player.Invincible);
                Assert.NotEqual(0, stage.DamagedEnemyShot);

                EngineTests.Key(engine, Keys.Escape, true);
                Assert.IsType<GameOver>(GameData.Step(loop));
                Assert.Equal(ClearState.Failed, HighScore.Instance.GetState(name, 1));
            });
        }

        [Fact]
        public void EnemiesPlayTheirShotSoundOnlyWhenTheyFire()
        {
            string seFile = Path.GetTempFileName();
            File.WriteAllText(seFile, "敵03.ショット\n敵05.ショット\n");
            AudioController.LoadSE(seFile, "");
            File.Delete(seFile);
            GameData.SelectTestStage(0, "testdata/sound");
            GameData.Run(engine =>
            {
                Stage stage = new Stage(engine);
                IEnumerator<Scene> loop = stage.MainLoop().GetEnumerator();
                while (stage.StageFrameCount < 100)
                    GameData.Step(loop);
                int before = AudioController.PlaySE("敵03.ショット");
                while (stage.StageFrameCount < 140)
                    GameData.Step(loop);
                // In 40 frames Zako03 fires a volley every 5 frames and the attacking Zako05 a shot every 8.
                Assert.Equal(8 + 5, AudioController.PlaySE("敵03.ショット") - before - 1);
            });
        }
    }
}
