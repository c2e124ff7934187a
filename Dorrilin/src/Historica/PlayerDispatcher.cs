/*
 * Routes player callbacks to one helper per player type and owns the shapes they draw with. The
 * static constructor builds every non-nested type in the Players namespace through its public
 * parameterless constructor. It files the helper, info attribute and shape under the attribute's
 * PlayerType, and Add throws if two classes claim the same type. Each dispatch method checks the
 * helper dictionary first, so a player of an unregistered type is skipped. Unlike the enemy
 * dispatcher, CallbackDestruct passes no commit result.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
namespace Dorrilin.Historica
{
    public unsafe sealed class PlayerDispatcher
    {
        public static readonly Dictionary<PlayerType, PlayerHelper> PlayerHelpers = new Dictionary<PlayerType, PlayerHelper>();
        public static readonly Dictionary<PlayerType, PlayerInfoAttribute> PlayerInfoMapper = new Dictionary<PlayerType, PlayerInfoAttribute>();
        public static readonly Dictionary<PlayerType, Shape> PlayerShapes = new Dictionary<PlayerType, Shape>();
        /// <summary>
        /// Keyed by lower-cased file name, so helpers naming one file in any casing share a single
        /// Shape.
        /// </summary>
        public static Dictionary<string, Shape> ShapeCache = new Dictionary<string, Shape>();

        /// <summary>
        /// Must run before Draw, which uses each shape's Renderer.
        /// </summary>
        public static void RegisterShapes(Dorrilin.orzEngine.Engine engine)
        {
            foreach (Shape s in ShapeCache.Values)
            {
                s.CreateRenderer(engine);
            }
        }
        static PlayerDispatcher()
        {
            Assembly assem = Assembly.GetCallingAssembly();
            foreach (Type t in assem.GetTypes())
            {
                if (t.Namespace == "Dorrilin.Historica.Players")
                {
                    if (!t.IsNested)
                    {
                        PlayerInfoAttribute attr = PlayerInfoAttribute.GetAttribute(t);
                        PlayerHelpers.Add(attr.Type, t.GetConstructor(Type.EmptyTypes).Invoke(Type.EmptyTypes) as PlayerHelper);
                        PlayerInfoMapper.Add(attr.Type, attr);
                        Shape s;
                        string key = attr.ShapeName.ToLower();
                        if (!ShapeCache.TryGetValue(key, out s))
                        {
                            s = new Shape();
                            s.Read(attr.ShapeName);
                            ShapeCache[key] = s;
                        }
                        PlayerShapes.Add(attr.Type, s);
                    }
                }
            }
        }
        public static void CallbackUpdate(ref Player player, int index)
        {
            if (PlayerHelpers.ContainsKey(player.Type))
                PlayerHelpers[player.Type].CallbackUpdate(ref player, index);
        }
        public static void CallbackSetCollision(ref Player player, int index)
        {
            if (PlayerHelpers.ContainsKey(player.Type))
                PlayerHelpers[player.Type].CallbackSetCollision(ref player, index);
        }
        /// <summary>
        /// Player taken by value, so helper changes reach only the copy.
        /// </summary>
        public static void CallbackCommit(Player player)
        {
            if (PlayerHelpers.ContainsKey(player.Type))
                PlayerHelpers[player.Type].CallbackCommit(ref player);

        }
        public static void CallbackDraw(Player player)
        {
            if (PlayerHelpers.ContainsKey(player.Type))
                PlayerHelpers[player.Type].CallbackDraw(ref player, PlayerShapes[player.Type]);

        }
        /// <summary>
        /// DrawCommit then Clear per cached shape, so shared shapes flush once and start empty on
        /// the next call.
        /// </summary>
        public static void Draw()
        {
            foreach (Shape s in ShapeCache.Values)
            {
                s.Renderer.DrawCommit();
                s.Renderer.Clear();
            }
        }

        public static void CallbackConstruct(ref Player player)
        {
            if (PlayerHelpers.ContainsKey(player.Type))
                PlayerHelpers[player.Type].CallbackConstruct(ref player);
        }
        public static void CallbackDestruct(ref Player player)
        {
            if (PlayerHelpers.ContainsKey(player.Type))
                PlayerHelpers[player.Type].CallbackDestruct(ref player);
        }



    }

}
