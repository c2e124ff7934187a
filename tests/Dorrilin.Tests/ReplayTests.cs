/*
 * Plays a stage with scripted keys, checks the replay file it saves, then replays it in demo mode
 * and expects the same player position and score on every frame; a second test checks that the
 * debug pause holds the stage frame count until the step key is hit. Both go through the GameData
 * helpers, which step a scene's loop one frame at a time.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Dorrilin.Historica;
using Microsoft.DirectX;
using Xunit;

namespace Dorrilin.Tests
{
    public class ReplayTests
    {
        [Fact]
        public void PlayedStageIsSavedAndTheDemoReplaysItToTheSameScore()
        {
            GameData.SelectTestStage(0, "testdata\\replay");
            int cursor = Stages.Instance.StageCursor;
            GameData.Run(engine =>
            {
                // Removes any file at the replay path so the one loaded afterwards comes from this
                // run.
                File.Delete(GameHelper.GetNextReplayFile());
                Stage stage = new Stage(engine);
                IEnumerator<Scene> loop = stage.MainLoop().GetEnumerator();
                var positions = new List<Vector2>();
                var scores = new List<int>();
                // X stays held all run; Left is held for frames 20 to 39 and Right for 50 to 79,
                // each set before the frame's step reads it.
                EngineTests.Key(engine, Keys.X, true);
                for (int frame = 0; frame < 100; frame++)
                {
                    EngineTests.Key(engine, Keys.Left, frame >= 20 && frame < 40);
                    EngineTests.Key(engine, Keys.Right, frame >= 50 && frame < 80);
                    GameData.Step(loop);
                    positions.Add(stage.GetPlayer(-1).Position);
                    scores.Add(GameData.Score(stage));
                    // The frame's input byte drives the key state; a hit is a bit new to this frame.
                    Assert.Equal(frame >= 20 && frame < 40, stage.GetKeyState(GameActions.Left));
                    Assert.Equal(frame == 20 || frame == 50, stage.GetKeyHitState(GameActions.Left) || stage.GetKeyHitState(GameActions.Right));
                }
                EngineTests.Key(engine, Keys.X, false);
                EngineTests.Key(engine, Keys.Right, false);
                EngineTests.Key(engine, Keys.Escape, true);
                // Escape moves the stage to GameOver.
                Assert.IsType<GameOver>(GameData.Step(loop));
                EngineTests.Key(engine, Keys.Escape, false);
                Assert.True(scores[99] > 0);

                Replay replay = Replay.Load(GameHelper.GetNextReplayFile());
                Assert.Equal(cursor, replay.Stage);
                Assert.Equal(0, replay.Level);
                Assert.Equal(100, replay.KeyInput.Length);
                // One byte per frame: X alone gives 0x10, and Left at frame 20 adds 0x08 to make
                // 0x18.
                Assert.Equal(0x10, replay.KeyInput[0]);
                Assert.Equal(0x18, replay.KeyInput[20]);

                // Demo mode makes the new stage take its input from the saved replay; the flag is
                // static, so finally resets it.
                GameHelper.IsDemoMode = true;
                try
                {
                    Stage demo = new Stage(engine);
                    loop = demo.MainLoop().GetEnumerator();
                    for (int frame = 0; frame < 100; frame++)
                    {
                        GameData.Step(loop);
                        // Positions and scores must match exactly, frame for frame.
                        Assert.Equal(positions[frame], demo.GetPlayer(-1).Position);
                        Assert.Equal(scores[frame], GameData.Score(demo));
                    }
                    // Played to its end, the demo returns to the title.
                    Scene next = demo;
                    while (next == demo)
                        next = GameData.Step(loop);
                    Assert.IsType<Title>(next);
                }
                finally
                {
                    GameHelper.IsDemoMode = false;
                }
            });
        }

        [Fact]
        public void PausedStageAdvancesOnlyOnTheStepKey()
        {
            GameData.SelectTestStage(0);
            GameData.Run(engine =>
            {
                // Debug mode lets F4 toggle the pause and F5 step a frame.
                Debugger.Instance.DebugEnabled = true;
                try
                {
                    Stage stage = new Stage(engine);
                    IEnumerator<Scene> loop = stage.MainLoop().GetEnumerator();
                    GameData.Step(loop);
                    Assert.Equal(1, stage.StageFrameCount);
                    EngineTests.Key(engine, Keys.F4, true);
                    // The step on which F4 pauses does not advance the count, nor do the steps
                    // after it.
                    GameData.Step(loop);
                    EngineTests.Key(engine, Keys.F4, false);
                    GameData.Step(loop);
                    GameData.Step(loop);
                    Assert.Equal(1, stage.StageFrameCount);
                    EngineTests.Key(engine, Keys.F5, true);
                    // Hitting F5 while paused advances exactly one frame.
                    GameData.Step(loop);
                    EngineTests.Key(engine, Keys.F5, false);
                    GameData.Step(loop);
                    Assert.Equal(2, stage.StageFrameCount);
                    EngineTests.Key(engine, Keys.F4, true);
                    // F4 again resumes within the same step, taking the count to 3.
                    GameData.Step(loop);
                    EngineTests.Key(engine, Keys.F4, false);
                    Assert.Equal(3, stage.StageFrameCount);
                }
                finally
                {
                    Debugger.Instance.DebugEnabled = false;
                }
            });
        }
    }
}
