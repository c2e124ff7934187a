using System;
using System.Collections.Generic;
using System.Reflection;
using Dorrilin.orzEngine;
namespace Dorrilin.Historica
{
    /// <summary>
    /// Routes effect callbacks to one helper per EffectType, indexed by the enum's numeric value.
    /// </summary>
    public unsafe sealed class EffectDispatcher
    {
        public static readonly EffectHelper[] EffectHelpers;
        public static readonly EffectInfoAttribute[] EffectInfoMapper;
        public static readonly Shape[] EffectShapes;
        public static Dictionary<string, Shape> ShapeCache = new Dictionary<string, Shape>();
        public static Stage _stage;
        public static void RegisterShapes(Dorrilin.orzEngine.Engine engine)
        {
            foreach (Shape s in ShapeCache.Values)
            {
                s.CreateRenderer(engine);
            }
        }
        /// <summary>
        /// Looks up the effect's type in the stage header table by unique ID.
        /// </summary>
        public static EffectType GetShotType(ref Effect shot)
        {
            return Stage._EffectHeaders[shot.UniqueID].Type;
        }

        public static int GetShotTypeID(ref Effect shot)
        {
            return (int)GetShotType(ref shot);
        }
        /// <summary>
        /// Gives the stage to every effect helper, which keep their own reference.
        /// </summary>
        public static void SetStage(Stage stage)
        {
            _stage = stage;
            for (int i = 0; i < EffectHelpers.Length; i++)
                EffectHelpers[i]._stage = stage;
            return;
        }
        /// <summary>
        /// Array sizing by class count requires EffectType values dense from zero, one class each.
        /// </summary>
        static EffectDispatcher()
        {
            Assembly assem = Assembly.GetCallingAssembly();
            List<Type> alConst = new List<Type>();
            foreach (Type t in assem.GetTypes())
            {
                if (t.Namespace == "Dorrilin.Historica.Effects")
                {
                    if (!t.IsNested)
                    {
                        alConst.Add(t);
                    }
                }
            }
            EffectHelpers = new EffectHelper[alConst.Count];
            EffectInfoMapper = new EffectInfoAttribute[alConst.Count];
            EffectShapes = new Shape[alConst.Count];
            foreach (Type t in alConst)
            {
                EffectInfoAttribute attr = EffectInfoAttribute.GetAttribute(t);
                EffectHelpers[(int)attr.Type] = t.GetConstructor(Type.EmptyTypes).Invoke(Type.EmptyTypes) as EffectHelper;
                EffectInfoMapper[(int)attr.Type] = attr;
                Shape s;
                // Effects naming the same shape file without regard to case share one Shape.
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
        public static void CallbackUpdate(ref Effect shot, int index)
        {
            EffectHelpers[GetShotTypeID(ref shot)].CallbackUpdate(ref shot, index);
        }
        public static void CallbackCommit(Effect shot)
        {
            EffectHelpers[GetShotTypeID(ref shot)].CallbackCommit(ref shot);
        }
        public static void CallbackDraw(Effect shot)
        {
            int type = GetShotTypeID(ref shot);
            EffectHelpers[type].CallbackDraw(ref shot, EffectShapes[type]);
        }
        /// <summary>
        /// Commits and clears each shared renderer once per frame.
        /// </summary>
        public static void Draw()
        {
            foreach (Shape s in ShapeCache.Values)
            {
                s.Renderer.DrawCommit();
                s.Renderer.Clear();
            }
        }

        public static void CallbackConstruct(ref Effect shot)
        {
            EffectHelpers[GetShotTypeID(ref shot)].CallbackConstruct(ref shot);
        }
        public static void CallbackDestruct(ref Effect shot, CommitResult result)
        {
            EffectHelpers[GetShotTypeID(ref shot)].CallbackDestruct(ref shot, result);
        }
    }
}
