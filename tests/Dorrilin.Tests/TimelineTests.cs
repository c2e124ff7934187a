using System.Collections.Generic;
using System.Windows.Forms;
using Dorrilin.Historica;
using Microsoft.DirectX;
using Xunit;

namespace Dorrilin.Tests
{
    public class TimelineTests
    {
        [Fact]
        public void LapGhostReplaysTheFirstLapAndItsShotsHitTheEnemiesOfNow()
        {
            GameData.SelectTestStage(2);
            GameData.Run(engine =>
            {
                Stage stage = new Stage(engine);
                IEnumerator<Scene> loop = stage.MainLoop().GetEnumerator();
                var lap0 = new List<Vector2>();
                while (stage.StageFrameCount < 60)
                {
                    // Two shots at the enemy just above, then a move to the right.
                    EngineTests.Key(engine, Keys.X, stage.StageFrameCount < 5);
                    EngineTests.Key(engine, Keys.Right, stage.StageFrameCount >= 35 && stage.StageFrameCount < 45);
                    lap0.Add(stage.GetPlayer(-1).Position);
                    GameData.Step(loop);
                }
                Enemy enemy;
                Assert.True(stage.QueryObjectInfoInStageFrame(out enemy, 1, 60));
                int lifeAfterLap0 = enemy.Life;
                Assert.True(lifeAfterLap0 < 10000000);

                EngineTests.Key(engine, Keys.Right, false);
                GameData.Step(loop);
                GameData.Step(loop);
                int ghostID = stage.LastPlayerID;
                Assert.NotEqual(0, ghostID);
                while (stage.StageFrameCount < 110)
                {
                    // A ghost copies its target's record of the frame it updates in, one frame behind.
                    Assert.Equal(lap0[stage.StageFrameCount - 61], stage.GetPlayer(ghostID).Position);
                    GameData.Step(loop);
                }
                // The live player, a lane higher, stayed and did nothing this lap; the ghost fired
                // the lap's two shots again, and they hit the enemy of now where the first two hit.
                Assert.Equal(lap0[59].X, stage.GetPlayer(-1).X);
                Assert.Equal(lap0[0].Y - TextParam.Get<float>("自機.周回ごとのY移動距離"), stage.GetPlayer(-1).Y);
                Assert.Equal(2, Stage._PlayerShotHeaders.FindAll(h => h.ParentID == ghostID).Count);
                Assert.True(stage.QueryObjectInfoInStageFrame(out enemy, 1, 110));
                Assert.Equal(lifeAfterLap0 - (10000000 - lifeAfterLap0), enemy.Life);
            });
        }

        [Fact]
        public void ReverseRestoresTheWorldAndLeavesAGhostOfTheAbandonedRun()
        {
            GameData.SelectTestStage(0, "testdata\\rev");
            GameData.Run(engine =>
            {
                Stage stage = new Stage(engine);
                Assert.Equal(30, stage.ReverseInterval);
                IEnumerator<Scene> loop = stage.MainLoop().GetEnumerator();
                var firstRun = new List<Vector2>();
                EngineTests.Key(engine, Keys.Right, true);
                while (stage.StageFrameCount < 60)
                {
                    firstRun.Add(stage.GetPlayer(-1).Position);
                    GameData.Step(loop);
                }
                firstRun.Add(stage.GetPlayer(-1).Position);
                int lapGhost = stage.LastPlayerID;
                Assert.Equal(firstRun[60 - 40 - 1], stage.GetPlayer(lapGhost).Position);
                Assert.Equal(1 + 4, Stage._EnemyShotHeaders.Count);

                // Down held on a reverse boundary runs time backwards; the shot key does nothing then.
                EngineTests.Key(engine, Keys.Right, false);
                EngineTests.Key(engine, Keys.Down, true);
                EngineTests.Key(engine, Keys.X, true);
                int shots = Stage._PlayerShotHeaders.Count;
                GameData.Step(loop);
                Assert.Equal(59, stage.StageFrameCount);
                EngineTests.Key(engine, Keys.Down, false);
                while (stage.StageFrameCount > 30)
                {
                    Assert.Equal(stage.StageFrameCount > 40, stage.GetPlayer(lapGhost).UniqueID == lapGhost);
                    GameData.Step(loop);
                }
                // Only the live player was not taken back: it stayed where it was in the lap it is in.
                Assert.Equal(shots, Stage._PlayerShotHeaders.Count);
                Assert.Equal(new Vector2(firstRun[60].X, firstRun[0].Y), stage.GetPlayer(-1).Position);
                EngineTests.Key(engine, Keys.X, false);

                // Forward again at 30: the abandoned run becomes a ghost that follows its recording to 60.
                GameData.Step(loop);
                int abandoned = stage.LastPlayerID;
                Player ghost = stage.GetPlayer(abandoned);
                Assert.True(ghost.GhostOffsetAbsolute);
                Assert.Equal(stage.GetPlayer(-1).UniqueID, ghost.GhostTargetID);
                int next;
                Assert.True(stage.QueryTrueFrameLink(30, out next));
                Assert.Equal(31, next);
                Assert.False(stage.QueryTrueFrameLink(60, out next));
                while (stage.StageFrameCount <= 60)
                {
                    Assert.Equal(firstRun[stage.StageFrameCount], stage.GetPlayer(abandoned).Position);
                    GameData.Step(loop);
                }
                Assert.Equal(0, stage.GetPlayer(abandoned).UniqueID);
                // The new timeline is recorded after the old one and maps stage frame 31 on.
                Assert.True(stage.QueryTrueFrameLink(61, out next));
                Assert.Equal(62, next);
                Player live;
                Assert.True(stage.QueryObjectInfoInStageFrame(out live, stage.GetPlayer(-1).UniqueID, 31));
                Assert.Equal(firstRun[60].X, live.X);
                // The enemy replayed its recorded volley at 40 as four new shots.
                Assert.Equal(1 + 4 + 4, Stage._EnemyShotHeaders.Count);
            });
        }

        [Fact]
        public void ReverseOverADestructionTakesBackItsScore()
        {
            string name = GameData.SelectTestStage(0);
            GameData.Run(engine =>
            {
                Stage stage = new Stage(engine);
                IEnumerator<Scene> loop = stage.MainLoop().GetEnumerator();
                EngineTests.Key(engine, Keys.X, true);
                while (stage.StageFrameCount < 90)
                    GameData.Step(loop);
                int score = GameData.Score(stage);
                Assert.True(score > 0);

                // Time run back to the start brings the enemy back and takes its score with it.
                EngineTests.Key(engine, Keys.Down, true);
                while (stage.StageFrameCount > 0)
                    GameData.Step(loop);
                EngineTests.Key(engine, Keys.Down, false);
                Scene next = GameData.Step(loop);
                Assert.Equal(1, stage.StageFrameCount);
                Assert.Equal(0, GameData.Score(stage));

                // Shot down again on the way to the clear, it counts once.
                while (next == stage)
                    next = GameData.Step(loop);
                Assert.Equal(score, HighScore.Instance.Get(name, 0));
            });
        }
    }
}
