/*
 * Routes player shot callbacks to one helper per shot type, stored in arrays indexed by
 * PlayerShotType. The static constructor gathers the non-nested types of the PlayerShots namespace
 * and sizes the helper, attribute and shape arrays to that count. It fills each slot at the
 * attribute's enum value, so values must lie between 0 and count minus one. Each dispatch reads
 * the shot's type by UniqueID from the static header table on Stage and indexes the arrays
 * directly, so an unknown type throws instead of being skipped. SetStage and RegisterShapes
 * prepare the helpers and renderers before use.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
namespace Dorrilin.Historica
{
    public unsafe sealed class PlayerShotDispatcher
    {
        public static readonly PlayerShotHelper[] PlayerShotHelpers;
        public static readonly PlayerShotInfoAttribute[] PlayerShotInfoMapper;
        public static readonly Shape[] PlayerShotShapes;
        /// <summary>
        /// Lower-cased file name key, so types naming the same file share one Shape.
        /// </summary>
        public static Dictionary<string, Shape> ShapeCache = new Dictionary<string, Shape>();
        public static Stage _stage;
        public static void RegisterShapes(Dorrilin.orzEngine.Engine engine)
        {
            foreach (Shape s in ShapeCache.Values)
            {
                s.CreateRenderer(engine);
            }
        }
        public static void SetStage(Stage stage)
        {
            _stage = stage;
            // Every helper is given the same stage, and a later call replaces it in all of them.
            for (int i = 0; i < PlayerShotHelpers.Length; i++)
                PlayerShotHelpers[i]._stage = stage;
        }
        static PlayerShotDispatcher()
        {
            Assembly assem = Assembly.GetCallingAssembly();
            List<Type> helperTypes = new List<Type>();
            foreach (Type t in assem.GetTypes())
            {
                if (t.Namespace == "Dorrilin.Historica.PlayerShots")
                {
                    if (!t.IsNested)
                    {
                        helperTypes.Add(t);
                    }
                }
            }
            PlayerShotHelpers = new PlayerShotHelper[helperTypes.Count];
            PlayerShotInfoMapper = new PlayerShotInfoAttribute[helperTypes.Count];
            PlayerShotShapes = new Shape[helperTypes.Count];
            foreach (Type t in helperTypes)
            {
                PlayerShotInfoAttribute attr = PlayerShotInfoAttribute.GetAttribute(t);
                // Invoke fails if the type has no public parameterless constructor. An enum value
                // at or beyond the helper count throws IndexOutOfRangeException.
                PlayerShotHelpers[(int)attr.Type] = t.GetConstructor(Type.EmptyTypes).Invoke(Type.EmptyTypes) as PlayerShotHelper;
                PlayerShotInfoMapper[(int)attr.Type] = attr;

                Shape s;
                string key = attr.ShapeName.ToLower();
                if (!ShapeCache.TryGetValue(key, out s))
                {
                    s = new Shape();
                    s.Read(attr.ShapeName);
                    ShapeCache[key] = s;
                }
                PlayerShotShapes[(int)attr.Type] = s;
            }
        }
        public static PlayerShotType GetShotType(ref PlayerShot shot)
        {
            return Stage._PlayerShotHeaders[shot.UniqueID].Type;
        }
        public static int GetShotTypeID(ref PlayerShot shot)
        {
            return (int)GetShotType(ref shot);
        }

        /// <summary>
        /// Shot passed by value, so helper writes go to this copy only.
        /// </summary>
        public static void CallbackCommit(PlayerShot shot)
        {
            PlayerShotHelpers[GetShotTypeID(ref shot)].CallbackCommit(ref shot);
        }
        public static void CallbackUpdate(ref PlayerShot shot, int objectIndex)
        {
            PlayerShotHelpers[GetShotTypeID(ref shot)].CallbackUpdate(ref shot, objectIndex);
        }
        public static void CallbackSetCollision(ref PlayerShot shot, int objectIndex)
        {
            PlayerShotHelpers[GetShotTypeID(ref shot)].CallbackSetCollision(ref shot, objectIndex);
        }
        public static void CallbackDraw(PlayerShot shot)
        {
            int type = GetShotTypeID(ref shot);
            PlayerShotHelpers[type].CallbackDraw(ref shot, PlayerShotShapes[type]);
        }
        /// <summary>
        /// Calls DrawCommit then Clear on each cached shape's renderer, so shapes shared by several
        /// types flush once per call.
        /// </summary>
        public static void Draw()
        {
            foreach (Shape s in ShapeCache.Values)
            {
                s.Renderer.DrawCommit();
                s.Renderer.Clear();
            }
        }

        public static void CallbackConstruct(ref PlayerShot shot)
        {
            PlayerShotHelpers[GetShotTypeID(ref shot)].CallbackConstruct(ref shot);
        }
        public static void CallbackDestruct(ref PlayerShot shot)
        {
            PlayerShotHelpers[GetShotTypeID(ref shot)].CallbackDestruct(ref shot);
        }
    }
}
