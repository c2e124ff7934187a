/*
 * Checks the game's rules and data without a running stage: stage and level cursors, high-score
 * keeping and its encrypted file, settings and their input mappings, typed text parameters and the
 * dictionary behind them, shapes read from XML, the per-frame history store, course and spline
 * sampling, and collision between dots, circles and rectangles. Tests that write data files in the
 * working directory keep the old content and restore it in finally, and those that attach a pad
 * detach it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Dorrilin.Historica;
using Dorrilin.orzEngine;
using Dorrilin.Util;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using DI = Microsoft.DirectX.DirectInput;
using Xunit;

namespace Dorrilin.Tests
{
    public class GameRulesTests
    {
        static Vector2 V(float x, float y) => new Vector2(x, y);
        /// <summary>
        /// Positions are compared to three decimal places; the sequence form also requires equal
        /// counts.
        /// </summary>
        static void Near(float x, float y, Vector2 v) { Assert.Equal(x, v.X, 3); Assert.Equal(y, v.Y, 3); }
        static void Near(Vector2[] e, IEnumerable<Vector2> a) { Assert.Equal(e.Length, a.Count()); foreach (var (x, y) in e.Zip(a, (x, y) => (x, y))) Near(x.X, x.Y, y); }

        /// <summary>
        /// Levels index as basic 0, senior 1, advanced 2: stage 0 offers all three, stage 1 only
        /// level 1, stage 2 levels 0 and 2.
        /// </summary>
        static Stages ThreeStages() => new Stages { Index = {
            new Stages.Stage { basic = true, senior = true, advanced = true },
            new Stages.Stage { senior = true },
            new Stages.Stage { basic = true, advanced = true } } };

        [Fact]
        public void StageCursorWrapsAndMovesTheLevelUpToOneTheStageOffers()
        {
            Stages s = ThreeStages();
            (int, int) Move(Action a) { a(); return (s.StageCursor, s.LevelCursor); }
            // Prev wraps round to the last stage; moving to stage 1, which offers only level 1,
            // turns level 2 into 1, and stage 0 keeps it because it offers every level.
            Assert.Equal(new[] { (2, 2), (0, 2), (1, 1), (0, 1) }, new[] { Move(s.Prev), Move(s.Next), Move(s.Next), Move(s.Prev) });
            s.StageCursor = 3;
            // A cursor past the last stage is not available.
            Assert.False(s.Available());
        }

        [Fact]
        public void LevelUpAndDownWrapAndSkipLevelsTheStageLacks()
        {
            Stages s = ThreeStages();
            int Level(Action a) { a(); return s.LevelCursor; }
            s.StageCursor = 2;
            // On stage 2 LevelUp reaches 2 and then wraps to 0, never stopping on the missing
            // level 1; LevelDown runs the same way back.
            Assert.Equal(new[] { 2, 0, 2, 0 }, new[] { Level(s.LevelUp), Level(s.LevelUp), Level(s.LevelDown), Level(s.LevelDown) });
            s.StageCursor = 1;
            // Stage 1 has one level, so both moves stay on it.
            Assert.Equal(new[] { 1, 1 }, new[] { Level(s.LevelDown), Level(s.LevelUp) });
        }

        [Fact]
        public void HighScoreKeepsTheBestScoreWithItsRatioAndTheBestState()
        {
            HighScore h = new HighScore();
            (int, float, ClearState) At(string n, int l) => (h.Get(n, l), h.GetRatio(n, l), h.GetState(n, l));
            h.Update("s", 2, 500, 1000, ClearState.Cleared);
            // A lower score with a better clear keeps 500 and its ratio 500/1000 = 0.5 but raises
            // the state.
            h.Update("s", 2, 300, 1000, ClearState.NoMissCleared);
            Assert.Equal((500, 0.5f, ClearState.NoMissCleared), At("s", 2));
            // A higher score with a worse clear takes the score and ratio 800/1000 = 0.8 while the
            // best state stays.
            h.Update("s", 2, 800, 1000, ClearState.Failed);
            Assert.Equal((800, 0.8f, ClearState.NoMissCleared), At("s", 2));
            Assert.Equal((0, 0f, ClearState.NotPlayed), At("s", 0));
            // An update at level 7 is read back at level 1, with ratio 100/400 = 0.25.
            h.Update("s", 7, 100, 400, ClearState.Failed);
            Assert.Equal((100, 0.25f, ClearState.Failed), At("s", 1));
            Assert.Equal((0, 0f, ClearState.NotPlayed), At("x", 2));
            // Only one stage name was updated, so StageScore holds one entry.
            Assert.Single(h.StageScore);
        }

        [Fact]
        public void HighScoreFileIsEncryptedAndReadsBack()
        {
            const string file = "HighScore.dat", name = "round-trip-stage";
            // The working directory's HighScore.dat is kept and put back in finally, with the test
            // entry removed from the shared instance.
            byte[] old = File.Exists(file) ? File.ReadAllBytes(file) : null;
            try
            {
                HighScore.Instance.Update(name, 0, 1234, 2000, ClearState.Cleared);
                Assert.True(HighScore.Write());
                string raw = File.ReadAllText(file);
                // Neither the XML declaration nor the stage name shows in the file, so the content
                // is not stored as plain XML.
                Assert.False(raw.Contains("<?xml") || raw.Contains(name));
                // Create builds a new instance from the file rather than returning the shared one;
                // the ratio is 1234/2000 = 0.617.
                HighScore read = HighScore.Create();
                Assert.NotSame(HighScore.Instance, read);
                Assert.Equal((1234, 0.617f, ClearState.Cleared), (read.Get(name, 0), read.GetRatio(name, 0), read.GetState(name, 0)));
                File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
                // A three-byte file that cannot be read back yields an empty score list instead of
                // an exception.
                Assert.Empty(HighScore.Create().StageScore);
            }
            finally
            {
                HighScore.Instance.StageScore.RemoveAll(s => s.name == name);
                if (old == null) File.Delete(file); else File.WriteAllBytes(file, old);
            }
        }

        [Fact]
        public void SettingsWriteTheSharedInstanceAndCreateReadsItBack()
        {
            // The settings file is read first so that finally can write it back unchanged, along
            // with the three fields of the shared instance.
            string file = "Settings/historica_setting.xml", old = File.ReadAllText(file);
            Settings s = Settings.Instance;
            var keep = (s.ButtonBarrier, s.KeyNext, s.UseAudio);
            try
            {
                s.ButtonBarrier = 9; s.KeyNext = Keys.A; s.UseAudio = false;
                // Write saves the shared instance, and the key is stored under its enum name.
                Assert.True(Settings.Write());
                Assert.Contains("<KeyNext>A</KeyNext>", File.ReadAllText(file));
                Settings read = Settings.Create();
                // KeyShot, left untouched, reads back as X.
                Assert.Equal((9, Keys.A, false, Keys.X), (read.ButtonBarrier, read.KeyNext, read.UseAudio, read.KeyShot));
            }
            finally
            {
                (s.ButtonBarrier, s.KeyNext, s.UseAudio) = keep;
                File.WriteAllText(file, old);
            }
        }

        [Fact]
        public void SettingsMapPadButtonsAndKeysOntoGameActions()
        {
            Guid pad = Guid.NewGuid();
            byte[] buttons = new byte[32];
            // Button 1 is held from the start yet turns on no slot under these settings.
            buttons[1] = 0x80;
            DI.Manager.Attach(pad, new DI.JoystickState(0, 0, buttons));
            try
            {
                Engine.Run(engine =>
                {
                    new Settings { ButtonBarrier = 6, KeyNext = Keys.A }.UpdateInputMappings(engine);
                    engine.UpdateDeviceState();
                    Assert.DoesNotContain(true, engine.KeyState);
                    buttons[6] = 0x80;
                    DI.Manager.Attach(pad, new DI.JoystickState(0, 0, buttons));
                    EngineTests.Key(engine, Keys.A, true);
                    engine.UpdateDeviceState();
                    // Pressing button 6 and key A turns on slots 5 and 6 of the eight slots and
                    // nothing else.
                    Assert.Equal(new[] { false, false, false, false, false, true, true, false }, engine.KeyState);
                }, true, ScreenRotateMode.Direct);
            }
            finally
            {
                DI.Manager.Detach(pad);
            }
        }

        [Fact]
        public void TextParamReadsTypedValuesFromTheDataFile()
        {
            GameData.Load();
            // The count matches the number of value elements in the file, so each one yields an
            // entry.
            Assert.Equal(Regex.Matches(File.ReadAllText("data/textvalue.xml"), "<value ").Count, TextParam.Instance.Count);
            Assert.Equal(120, TextParam.Get<int>("自機.無敵時間"));
            Assert.Equal(8f, TextParam.Get<float>("自機.通常速度"));
            Assert.Equal(40f, TextParam.Get<float>("背景.ステップ描画幅"));
            ColorValue c = TextParam.Get<ColorValue>("自機.線の色");
            Assert.Equal((0.3f, 1f, 1f, 1f), (c.Red, c.Green, c.Blue, c.Alpha));
            // Get casts the stored object, so asking for a float where another type was stored
            // throws InvalidCastException.
            Assert.Throws<InvalidCastException>(() => TextParam.Get<float>("背景.球の数"));
        }

        [Fact]
        public void DictionaryParsesEachTypeNameAndDefaultsMissingColourChannels()
        {
            var d = new SerializableDictionary();
            // Each value's type attribute picks how its text or child element is parsed.
            d.ReadXml(XmlReader.Create(new StringReader(@"<TextParam>
    <value name='s' type='string'>hi</value>
    <value name='i' type='Int32'>-3</value>
    <value name='f' type='Single'>1.5</value>
    <value name='c' type='ColorValue'><ColorValue r='0.5' a='1'/>
    </value>
    <value name='v' type='Vector2'><Vector2 x='1' y='2'/>
    </value>
    <value name='w' type='Vector3'><Vector3 x='1' z='3'/>
    </value>
    </TextParam>")));
            Assert.Equal(new object[] { "hi", -3, 1.5f }, new[] { d["s"], d["i"], d["f"] });
            ColorValue c = (ColorValue)d["c"];
            // Colour and vector attributes left out read as 0: g and b here, and y of the Vector3
            // below.
            Assert.Equal((0.5f, 0f, 0f, 1f), (c.Red, c.Green, c.Blue, c.Alpha));
            Assert.Equal(new Vector2(1, 2), d["v"]);
            Assert.Equal(new Vector3(1, 0, 3), d["w"]);
        }

        [Fact]
        public void DictionaryReadsBackEveryValueWriteXmlWrote()
        {
            var d = new SerializableDictionary { ["b"] = true, ["c"] = new ColorValue(0.5f, 0, 0, 1), ["f"] = 1.5f, ["x"] = 2.5, ["s"] = "hi" };
            var text = new StringWriter();
            using (XmlWriter w = XmlWriter.Create(text))
                d.WriteXml(w);
            var read = new SerializableDictionary();
            read.ReadXml(XmlReader.Create(new StringReader(text.ToString())));
            // Bool, colour, single, double and string values written by WriteXml come back equal
            // after ReadXml.
            Assert.Equal(d, read);
        }

        [Fact]
        public void ShapeReadsClampsIndexesDrawsAndBreaksIntoDebris()
        {
            string name = "test-" + Guid.NewGuid() + ".xml", path = "data/Shapes/" + name;
            // The line is read when only two points exist, so 5 clamps to 1 and -4 to 0; the
            // second triangle's 9 clamps to 2 once three points exist.
            File.WriteAllText(path, "<s><size width='3' height='2'/><point x='-1' y='0'/><point x='2' y='1'/><line from='5' to='-4'/>" +
                "<point x='0' y='-2'/><triangle index0='0' index1='1' index2='2'/><triangle index0='2' index1='9' index2='1'/></s>");
            try
            {
                Shape shape = new Shape();
                shape.Read(name);
                // The bounds come from the points, x from -1 to 2 and y from -2 to 1, not from the
                // size element.
                Near(-1, -2, shape.topLeft);
                Near(2, 1, shape.bottomRight);
                DrawLayer layer = new DrawLayer(null);
                var red = new ColorValue(1, 0, 0, 1);
                float turn = (float)(Math.PI / 2);
                Near(16, 20, shape.Draw(layer, V(10, 20), V(2, 2), turn, red, new ColorValue()));
                // Each point is scaled by 2, turned a quarter ((x,y) to (-y,x)) and moved to
                // (10,20): (-1,0) gives a, (2,1) gives b, (0,-2) gives c.
                Vector2 a = V(10, 18), b = V(8, 24), c = V(14, 20);
                // The clamped line runs from point 1 to point 0, in the line colour.
                Near(new[] { b, a }, layer.Lines.Select(v => v.Position));
                Assert.Equal(red, layer.Lines[0].Color);
                Near(new[] { a, b, c, c, c, b }, layer.Triangles.Select(v => v.Position));
                // Debris holds one piece per triangle with the same three corners as drawn.
                Near(new[] { a, b, c, c, c, b }, shape.CreateDebris(V(10, 20), V(2, 2), turn).SelectMany(d => new[] { d.Position, d.Position2, d.Position3 }));
            }
            finally
            {
                File.Delete(path);
            }
        }

        static Enemy E(int id, float x) => new Enemy { UniqueID = id, X = x };

        [Fact]
        public void HistoryStoreFindsObjectsByFrameAndIdAndSurvivesSaveLoad()
        {
            var store = new HistoryStore<Enemy>();
            // Frame 0 holds ids 30, 10 and 20; frame 1 holds 20 with a new X, and 40.
            store.Add(E(30, 3)); store.Add(E(10, 1)); store.Add(E(20, 2)); store.EndFrame();
            store.Add(E(20, 22)); store.Add(E(40, 44)); store.EndFrame();
            var ms = new MemoryStream();
            store.Save(ms);
            ms.Position = 0;
            var loaded = new HistoryStore<Enemy>();
            loaded.Load(ms);
            foreach (var h in new[] { store, loaded })
            {
                // Two frames are ended, so the true frame is 2 and the last indexed frame is 1;
                // loading from the stream restores both.
                Assert.Equal((2, 1), (h.CurrentTrueFrame, h.LastIndexedFrame));
                Assert.True(h.TryGetObject(out Enemy e, 0, 30) && e.X == 3);
                Assert.True(h.TryGetObject(out e, 1, 20) && e.X == 22);
                // A lookup sees only the frame asked for: id 10 of frame 0 is not found in frame
                // 1, and the open frame 2 and frame -1 find nothing.
                Assert.False(h.TryGetObject(out e, 1, 10));
                Assert.False(h.TryGetObject(out e, 2, 20) || h.TryGetObject(out e, -1, 20));
                // Objects come back in the order added, not by id.
                Assert.Equal(new[] { 30, 10, 20 }, h.GetObjectsArray(0).Select(x => x.UniqueID));
                Assert.Equal(new[] { 20, 40 }, h.GetObjectsArray(1).Select(x => x.UniqueID));
                Assert.Empty(h.GetObjectsArray(2));
            }
            store.Add(E(50, 5)); store.EndFrame();
            store.Add(E(60, 6)); store.Add(E(10, 7)); store.EndFrame();
            // Deleting frames 1 to 2 empties both but leaves frame 3 at its own number.
            store.DeleteFrameRange(1, 2);
            Assert.Equal(new[] { 30, 10, 20 }, store.GetObjectsArray(0).Select(x => x.UniqueID));
            Assert.Empty(store.GetObjectsArray(1).Concat(store.GetObjectsArray(2)));
            Assert.True(store.TryGetObject(out Enemy d, 3, 10) && d.X == 7);
            Assert.True(store.TryGetObject(out d, 3, 60) && d.X == 6);
        }

        [Fact]
        public void CourseSamplesTheLoopedSplineThroughItsEdges()
        {
            string file = Path.GetTempFileName();
            // With 4 samples over a TimeSpan of 10, sample 2 falls at time 5 on the second edge,
            // whose (10,5) Scale doubles to (20,10).
            File.WriteAllText(file, "<Course><TimeSpan>10</TimeSpan><Scale>2</Scale>" +
                "<Edge time='0' x='0' y='0' direction='0.5' speed='2'/><Edge time='5' x='10' y='5' direction='-0.5' speed='2'/></Course>");
            try
            {
                Course c = Course.ReadCourse(file, 4);
                // Sample -1 gives (5,5), the looped position before sample 0.
                Near(new[] { V(0, 0), V(15, 5), V(20, 10), V(5, 5) }, new[] { 0, 1, 2, -1 }.Select(c.GetPosition));
                // Sample 0 takes the first edge's direction 0.5.
                Assert.Equal(new[] { 0.5, 0.352, -0.648 }, new[] { 0, 1, 3 }.Select(f => Math.Round(c.GetDirection(f), 3)));
                // A second course keeps its own samples.
                Course other = new Course { TimeSpan = 10, Scale = 1, _edges = { new Course.EdgeElement { x = 7, y = 3 } } };
                other.Create(4);
                Near(7, 3, other.GetPosition(0));
                Near(0, 0, c.GetPosition(0));
                File.Delete(file);
                // Once the file is gone ReadCourse returns null rather than throwing.
                Assert.Null(Course.ReadCourse(file, 4));
            }
            finally
            {
                // File.Delete does not throw when the file is already gone.
                File.Delete(file);
            }
        }

        [Fact]
        public void SplineRunsThroughItsPathPointsAndKeepsItsEndSlopesBeyondThem()
        {
            var bump = new Spline<float, FloatCalculator>(new Dictionary<float, EdgeInfo<float>> {
                [0] = new EdgeInfo<float>(0, 0), [2] = new EdgeInfo<float>(0, 0) }, new Dictionary<float, float> { [1] = 1 });
            // The curve passes through the path point's value 1 at 1 and reads the same 0.5 either
            // side of it.
            Assert.Equal(new[] { 0.5f, 1f, 0.5f }, new[] { bump[0.5f], bump[1], bump[1.5f] });
            var line = new Spline<float, FloatCalculator>(new Dictionary<float, EdgeInfo<float>> {
                [0] = new EdgeInfo<float>(0, 1), [2] = new EdgeInfo<float>(2, 1) });
            // With slope 1 at both ends the derivative is 1 between the edges and also at -1 and
            // 3, outside them.
            Assert.Equal(new[] { 1f, 1f, 1f }, new[] { line.Derivative(-1), line.Derivative(1.5f), line.Derivative(3) });
            // Edges either side of zero with no path points between them join in a straight line.
            var flat = new Spline<float, FloatCalculator>(new Dictionary<float, EdgeInfo<float>> {
                [-1] = new EdgeInfo<float>(5, 0), [1] = new EdgeInfo<float>(5, 0) });
            Assert.Equal(5f, flat[0]);
            // A default segment, with its fields unset, can be hashed and found in a set.
            Assert.Contains(default(Segment<object>), new HashSet<Segment<object>> { default(Segment<object>) });
        }

        [Fact]
        public void EnemyAndBackGroundInfoComeFromTheClassOfTheirType()
        {
            // Load reads the text parameters once; later calls return at once.
            GameData.Load();
            Assert.Equal(EnemyType.Zako03, new Enemy { Type = EnemyType.Zako03 }.Info.Type);
            Assert.Equal("Enemy07.xml", new Enemy { Type = EnemyType.Zako07 }.Info.ShapeName);
            Assert.Equal(BackGroundType.Default, new BackGround { Type = BackGroundType.Default }.Info.Type);
        }

        /// <summary>
        /// Each helper fills the bounding box after setting the shape, before any Intersects call.
        /// </summary>
        static CollisionInfo Box(CollisionInfo i) { i.UpdateBoundingBox(); return i; }
        static CollisionInfo Rect(float x, float y, float w, float h, float rot = 0) =>
            Box(new CollisionInfo { Type = CollisionShapeType.Rect, Rect = new RectInfo { Rectangle = new Rectangle(x, y, w, h), Rotation = rot } });
        static CollisionInfo Dot(float x, float y) => Box(new CollisionInfo { Type = CollisionShapeType.Dot, Dot = new DotInfo { Center = V(x, y) } });
        static CollisionInfo Circle(float x, float y, float r) =>
            Box(new CollisionInfo { Type = CollisionShapeType.Circle, Circle = new CircleInfo { Center = V(x, y), Radius = r } });

        static bool Hit(CollisionInfo a, CollisionInfo b)
        {
            // Hit also asserts that the test is symmetric, giving the same answer either way
            // round.
            bool ab = a.Intersects(ref b);
            Assert.Equal(ab, b.Intersects(ref a));
            return ab;
        }

        [Fact]
        public void DotsAndCirclesHitTheShapeNotJustItsBoundingBox()
        {
            float q = (float)(Math.PI / 4);
            Assert.True(Hit(Rect(0, 0, 10, 10), Dot(1, 1)));
            // The square turns about its centre (5,5): (1,1) lies 5.66 from it along a diagonal
            // that becomes an axis with half-size 5, so it misses, while (11,5) falls inside the
            // corner that now reaches x 12.07.
            Assert.False(Hit(Rect(0, 0, 10, 10, q), Dot(1, 1)));
            Assert.False(Hit(Rect(0, 0, 10, 10), Dot(11, 5)));
            Assert.True(Hit(Rect(0, 0, 10, 10, q), Dot(11, 5)));
            // Centres 5 apart with radii 3 and 2 just touch, which counts as a hit; 5.66 apart
            // they miss.
            Assert.True(Hit(Circle(0, 0, 3), Circle(3, 4, 2)));
            Assert.False(Hit(Circle(0, 0, 3), Circle(4, 4, 2)));
            // The nearest corner (10,10) is 2.83 from (12,12): radius 3 reaches it and 2.5 does
            // not, though the smaller circle's box still overlaps the rectangle.
            Assert.True(Hit(Rect(0, 0, 10, 10), Circle(12, 12, 3)));
            Assert.False(Hit(Rect(0, 0, 10, 10), Circle(12, 12, 2.5f)));
            CollisionInfo off = Dot(1, 1);
            off.Type = CollisionShapeType.Disabled;
            // A disabled shape hits nothing, even a rectangle around it.
            Assert.False(Hit(Rect(0, 0, 10, 10), off));
        }

        [Fact]
        public void RectanglesHitUnlessAnAxisOfEitherSeparatesThem()
        {
            float q = (float)(Math.PI / 4);
            // Both rectangles share the centre (5,1), so they overlap.
            Assert.True(Hit(Rect(0, 0, 10, 2), Rect(0, 0, 10, 2, q)));
            Assert.True(Hit(Rect(0, 0, 10, 10, q), Rect(8, 8, 4, 4)));
            // The turned square's diagonal axis separates the corner (10,10), 7.07 from its centre
            // and beyond the half-size 5, though the unturned axes still overlap; the corner (8,8)
            // above is only 4.24 along, so that pair hits.
            Assert.False(Hit(Rect(0, 0, 10, 10, q), Rect(10, 10, 4, 4)));
        }
    }
}
