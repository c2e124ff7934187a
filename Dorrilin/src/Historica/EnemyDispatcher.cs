/*
 * Routes enemy callbacks to one helper object per enemy type and owns the shapes they draw with;
 * the Zako12 enemy helper is also defined here. The static constructor builds each non-nested type
 * in the Enemies namespace. It files the helper, its info attribute and its shape in dictionaries
 * keyed by the attribute's type. Every dispatch method checks the helper dictionary first, so an
 * enemy whose type has no helper is skipped, and GetScore gives 0 for it. Shapes must get
 * renderers through RegisterShapes before Draw flushes them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
namespace Dorrilin.Historica
{
    public unsafe sealed class EnemyDispatcher
    {
        public static readonly Dictionary<EnemyType, EnemyHelper> EnemyHelpers = new Dictionary<EnemyType, EnemyHelper>();
        public static readonly Dictionary<EnemyType, EnemyInfoAttribute> EnemyInfoMapper = new Dictionary<EnemyType, EnemyInfoAttribute>();
        public static readonly Dictionary<EnemyType, Shape> EnemyShapes = new Dictionary<EnemyType, Shape>();
        /// <summary>
        /// Keyed by lower-cased file name, so several enemy types can share one Shape that is read
        /// only once.
        /// </summary>
        public static Dictionary<string, Shape> ShapeCache = new Dictionary<string, Shape>();

        public static void RegisterShapes(Dorrilin.orzEngine.Engine engine)
        {
            foreach (Shape s in ShapeCache.Values)
            {
                s.CreateRenderer(engine);
            }
        }
        static EnemyDispatcher()
        {
            Assembly assem = Assembly.GetCallingAssembly();
            foreach (Type t in assem.GetTypes())
            {
                if (t.Namespace == "Dorrilin.Historica.Enemies")
                {
                    if (!t.IsNested)
                    {
                        EnemyInfoAttribute attr = EnemyInfoAttribute.GetAttribute(t);
                        // Add throws on a repeated EnemyType and fails the whole static
                        // constructor, so each type may be claimed by one class only.
                        EnemyHelpers.Add(attr.Type, t.GetConstructor(Type.EmptyTypes).Invoke(Type.EmptyTypes) as EnemyHelper);
                        EnemyInfoMapper.Add(attr.Type, attr);
                        Shape s;
                        string key = attr.ShapeName.ToLower();
                        if (!ShapeCache.TryGetValue(key, out s))
                        {
                            s = new Shape();
                            s.Read(attr.ShapeName);
                            ShapeCache[key] = s;
                        }
                        EnemyShapes.Add(attr.Type, s);
                    }
                }
            }
        }
        public static void CallbackUpdate(ref Enemy enemy, int index)
        {
            if (EnemyHelpers.ContainsKey(enemy.Type))
                EnemyHelpers[enemy.Type].CallbackUpdate(ref enemy, index);
        }
        public static void CallbackSetCollision(ref Enemy enemy, int index)
        {
            if (EnemyHelpers.ContainsKey(enemy.Type))
                EnemyHelpers[enemy.Type].CallbackSetCollision(ref enemy, index);
        }
        /// <summary>
        /// Takes the enemy by value, so changes the helper makes reach only this copy.
        /// </summary>
        public static void CallbackCommit(Enemy enemy)
        {
            if (EnemyHelpers.ContainsKey(enemy.Type))
                EnemyHelpers[enemy.Type].CallbackCommit(ref enemy);

        }
        public static void CallbackDraw(Enemy enemy)
        {
            if (EnemyHelpers.ContainsKey(enemy.Type))
                EnemyHelpers[enemy.Type].CallbackDraw(ref enemy, EnemyShapes[enemy.Type]);
        }
        public static void CallbackDrawInfo(Enemy enemy)
        {
            if (EnemyHelpers.ContainsKey(enemy.Type))
                EnemyHelpers[enemy.Type].CallbackDrawInfo(ref enemy, EnemyShapes[enemy.Type]);
        }
        /// <summary>
        /// Calls DrawCommit then Clear on each cached shape, so a shape shared by several types is
        /// flushed once per call.
        /// </summary>
        public static void Draw()
        {
            foreach (Shape s in ShapeCache.Values)
            {
                s.Renderer.DrawCommit();
                s.Renderer.Clear();
            }
        }

        public static void CallbackConstruct(ref Enemy enemy)
        {
            if (EnemyHelpers.ContainsKey(enemy.Type))
                EnemyHelpers[enemy.Type].CallbackConstruct(ref enemy);
        }
        public static void CallbackDestruct(ref Enemy enemy, CommitResult result)
        {
            if (EnemyHelpers.ContainsKey(enemy.Type))
                EnemyHelpers[enemy.Type].CallbackDestruct(ref enemy, result);
        }
        public static int GetScore(ref Enemy enemy)
        {
            if (EnemyHelpers.ContainsKey(enemy.Type))
                return EnemyHelpers[enemy.Type].Score;
            else
                return 0;
        }
    }
}

namespace Dorrilin.Historica.Enemies
{
    #region enemies



    [EnemyInfo(EnemyType.Zako12, "Enemy12.xml")]
    public unsafe sealed class Zako12 : EnemyHelper
    {
        /// <summary>
        /// This first _score assignment is overwritten below; life, max life and score all end at
        /// 10,000,000.
        /// </summary>
        public override void Construct()
        {
            _score = 0;
            _size = 28.8675F;
            Life = 1000000 * 10;
            _score = _maxlife = Life;
            _gaugeSize = 100F;
        }

        public override void Destruct(CommitResult result)
        {
            switch (result)
            {
                case CommitResult.ContinueExisting:
                case CommitResult.DropByEscape:
                    break;
                case CommitResult.DropByCrash:
                    Dorrilin.audio.AudioController.PlaySE("敵12.破壊", 100F);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Beyond the life check, this helper's Update does nothing each frame.
        /// </summary>
        public override void Update()
        {
            if (Life <= 0)
            {
                return;
            }
        }

        public override void SetCollision()
        {
            // Collision value 30 is slightly above _size 28.8675.
            AddCollision(Position, 30F);
        }

        public override void Draw(ShapeRenderer sr)
        {
            Draw(sr, 0F);
        }
    }
    #endregion
}
