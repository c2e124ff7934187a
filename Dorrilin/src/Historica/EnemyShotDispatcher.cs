/*
 * Routes enemy shot callbacks to one helper per shot type, held in arrays indexed by the
 * EnemyShotType value. The static constructor first gathers every non-nested type in the
 * EnemyShots namespace and sizes the helper, attribute and shape arrays to that count. It then
 * fills each array at the type's enum index, so the enum values must run from 0 to one less than
 * the count. A shot's type is looked up by UniqueID in the stage's shot header table, and an
 * unregistered index throws rather than being skipped. SetStage hands the stage to every helper,
 * and RegisterShapes must run before Draw.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Dorrilin.orzEngine;
namespace Dorrilin.Historica
{
    public unsafe sealed class EnemyShotDispatcher
    {
        public static readonly EnemyShotHelper[] EnemyShotHelpers;
        public static readonly EnemyShotInfoAttribute[] EnemyShotInfoMapper;
        public static readonly Shape[] EnemyShotShapes;
        /// <summary>
        /// Lower-cased file name key, so types naming the same file share one Shape that is read
        /// only once.
        /// </summary>
        public static Dictionary<string, Shape> ShapeCache = new Dictionary<string,Shape>();
        public static Stage _stage;
        public static void RegisterShapes(Dorrilin.orzEngine.Engine engine)
        {
            foreach (Shape s in ShapeCache.Values)
            {
                s.CreateRenderer(engine);
            }
        }
        public static EnemyShotType GetShotType(ref EnemyShot shot)
        {
            // Stage._EnemyShotHeaders is static, so no stage instance is needed, but UniqueID must
            // have an entry in it.
            return Stage._EnemyShotHeaders[shot.UniqueID].Type;
        }
        public static int GetShotTypeID(ref EnemyShot shot)
        {
            return (int)GetShotType(ref shot);
        }
        public static void SetStage(Stage stage)
        {
            _stage = stage;
            for (int i = 0; i < EnemyShotHelpers.Length; i++)
                EnemyShotHelpers[i]._stage = stage;
        }
        static EnemyShotDispatcher()
        {
            Assembly assem = Assembly.GetCallingAssembly();
            // Types are collected first because the arrays can be sized only once the count is
            // known.
            List<Type> helperTypes = new List<Type>();
            foreach (Type t in assem.GetTypes())
            {
                if (t.Namespace == "Dorrilin.Historica.EnemyShots")
                {
                    if (!t.IsNested)
                    {
                        helperTypes.Add(t);
                    }
                }
            }
            EnemyShotHelpers = new EnemyShotHelper[helperTypes.Count];
            EnemyShotInfoMapper = new EnemyShotInfoAttribute[helperTypes.Count];
            EnemyShotShapes = new Shape[helperTypes.Count];
            foreach (Type t in helperTypes)
            {
                EnemyShotInfoAttribute attr = EnemyShotInfoAttribute.GetAttribute(t);
                EnemyShotHelpers[(int)attr.Type] = t.GetConstructor(Type.EmptyTypes).Invoke(Type.EmptyTypes) as EnemyShotHelper;
                EnemyShotInfoMapper[(int)attr.Type] = attr;

                Shape s;
                string key = attr.ShapeName.ToLower();
                if (!ShapeCache.TryGetValue(key, out s))
                {
                    s = new Shape();
                    s.Read(attr.ShapeName);
                    ShapeCache[key] = s;
                }
                EnemyShotShapes[(int)attr.Type] = s;
            }
        }
        public static void CallbackUpdate(ref EnemyShot shot, int index)
        {
            EnemyShotHelpers[GetShotTypeID(ref shot)].CallbackUpdate(ref shot, index);
        }
        public static void CallbackSetCollision(ref EnemyShot shot, int index)
        {
            EnemyShotHelpers[GetShotTypeID(ref shot)].CallbackSetCollision(ref shot, index);
        }
        /// <summary>
        /// Shot passed by value, so helper writes reach only this copy.
        /// </summary>
        public static void CallbackCommit(EnemyShot shot)
        {
            EnemyShotHelpers[GetShotTypeID(ref shot)].CallbackCommit(ref shot);
        }
        public static void CallbackDraw(EnemyShot shot)
        {
            int type = GetShotTypeID(ref shot);
            EnemyShotHelpers[type].CallbackDraw(ref shot, EnemyShotShapes[type]);
        }
        public static void Draw()
        {
            foreach (Shape s in ShapeCache.Values)
            {
                s.Renderer.DrawCommit();
                s.Renderer.Clear();
            }
        }

        public static void CallbackConstruct(ref EnemyShot shot)
        {
            EnemyShotHelpers[GetShotTypeID(ref shot)].CallbackConstruct(ref shot);
        }
        public static void CallbackDestruct(ref EnemyShot shot, CommitResult result)
        {
            EnemyShotHelpers[GetShotTypeID(ref shot)].CallbackDestruct(ref shot, result);
        }

        /// <summary>
        /// Constructs helpers 0 to 4 in turn against one default EnemyShot, so each sees whatever
        /// the previous one left in it. This needs at least five registered shot types.
        /// </summary>
        public static void CallbackConstructTmp()
        {
            EnemyShot s = new EnemyShot();
            EnemyShotHelpers[0].CallbackConstruct(ref s);
            EnemyShotHelpers[1].CallbackConstruct(ref s);
            EnemyShotHelpers[2].CallbackConstruct(ref s);
            EnemyShotHelpers[3].CallbackConstruct(ref s);
            EnemyShotHelpers[4].CallbackConstruct(ref s);
        }
    }
}
