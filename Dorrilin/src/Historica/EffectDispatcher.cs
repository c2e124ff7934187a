/*
 * Routes effect callbacks to one helper per effect type and owns the shapes those helpers draw
 * with. The static constructor collects every non-nested type in the Effects namespace. It then
 * places each helper, its info attribute and its shape in three arrays at the index of its
 * EffectType, so the enum values must run from 0 to one less than the helper count. An effect's
 * type is not read from the effect itself but from the stage's header table, by UniqueID.
 * RegisterShapes must run before Draw, which flushes and clears every shape's renderer.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Dorrilin.orzEngine;
namespace Dorrilin.Historica
{
    public unsafe sealed class EffectDispatcher
    {
        public static readonly EffectHelper[] EffectHelpers;
        public static readonly EffectInfoAttribute[] EffectInfoMapper;
        public static readonly Shape[] EffectShapes;
        /// <summary>
        /// Keyed by the shape file name in lower case, so helpers naming the same file in any
        /// casing share one Shape, and that file is read only once.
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
        public static EffectType GetEffectType(ref Effect effect)
        {
            return Stage._EffectHeaders[effect.UniqueID].Type;
        }

        public static int GetEffectTypeID(ref Effect effect)
        {
            return (int)GetEffectType(ref effect);
        }
        public static void SetStage(Stage stage)
        {
            _stage = stage;
            // Every helper gets the same stage, and calling this again replaces it for all of
            // them.
            for (int i = 0; i < EffectHelpers.Length; i++)
                EffectHelpers[i]._stage = stage;
        }
        static EffectDispatcher()
        {
            Assembly assem = Assembly.GetCallingAssembly();
            List<Type> helperTypes = new List<Type>();
            foreach (Type t in assem.GetTypes())
            {
                if (t.Namespace == "Dorrilin.Historica.Effects")
                {
                    if (!t.IsNested)
                    {
                        helperTypes.Add(t);
                    }
                }
            }
            EffectHelpers = new EffectHelper[helperTypes.Count];
            EffectInfoMapper = new EffectInfoAttribute[helperTypes.Count];
            EffectShapes = new Shape[helperTypes.Count];
            foreach (Type t in helperTypes)
            {
                EffectInfoAttribute attr = EffectInfoAttribute.GetAttribute(t);
                // An enum value at or above the helper count throws IndexOutOfRangeException here.
                // A type without a public parameterless constructor gets null from GetConstructor
                // and fails on Invoke.
                EffectHelpers[(int)attr.Type] = t.GetConstructor(Type.EmptyTypes).Invoke(Type.EmptyTypes) as EffectHelper;
                EffectInfoMapper[(int)attr.Type] = attr;
                Shape s;
                string key = attr.ShapeName.ToLower();
                if (!ShapeCache.TryGetValue(key, out s))
                {
                    s = new Shape();
                    s.Read(attr.ShapeName);
                    ShapeCache[key] = s;
                }
                EffectShapes[(int)attr.Type] = s;
            }
        }
        public static void CallbackUpdate(ref Effect effect, int index)
        {
            EffectHelpers[GetEffectTypeID(ref effect)].CallbackUpdate(ref effect, index);
        }
        public static void CallbackCommit(Effect effect)
        {
            EffectHelpers[GetEffectTypeID(ref effect)].CallbackCommit(ref effect);
        }
        /// <summary>
        /// Looks the type up once and hands the helper the Shape shared by all effects of that
        /// type.
        /// </summary>
        public static void CallbackDraw(Effect effect)
        {
            int type = GetEffectTypeID(ref effect);
            EffectHelpers[type].CallbackDraw(ref effect, EffectShapes[type]);
        }
        public static void Draw()
        {
            foreach (Shape s in ShapeCache.Values)
            {
                s.Renderer.DrawCommit();
                s.Renderer.Clear();
            }
        }

        public static void CallbackConstruct(ref Effect effect)
        {
            EffectHelpers[GetEffectTypeID(ref effect)].CallbackConstruct(ref effect);
        }
        public static void CallbackDestruct(ref Effect effect, CommitResult result)
        {
            EffectHelpers[GetEffectTypeID(ref effect)].CallbackDestruct(ref effect, result);
        }
    }
}
