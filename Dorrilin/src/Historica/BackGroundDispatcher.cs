/*
 * Routes background callbacks to one helper object per background type. The static constructor
 * scans the types that Assembly.GetCallingAssembly returns and builds each non-nested type in the
 * BackGrounds namespace through its public parameterless constructor. It files each helper and its
 * info attribute under the type named by that attribute. Each Callback method looks up the helper
 * for the record's Type and forwards to it, and a type with no helper is skipped silently.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
namespace Dorrilin.Historica
{
    public unsafe sealed class BackGroundDispatcher
    {
        public static readonly Dictionary<BackGroundType, BackGroundHelper> BackGroundHelpers = new Dictionary<BackGroundType, BackGroundHelper>();
        public static readonly Dictionary<BackGroundType, BackGroundInfoAttribute> BackGroundInfoMapper = new Dictionary<BackGroundType, BackGroundInfoAttribute>();
        /// <summary>
        /// Layer handed to every helper's CallbackDraw. Nothing in this class assigns it, so it
        /// must be set before drawing.
        /// </summary>
        public static DrawLayer _layer;
        static BackGroundDispatcher()
        {
            Assembly assem = Assembly.GetCallingAssembly();
            foreach (Type t in assem.GetTypes())
            {
                if (t.Namespace == "Dorrilin.Historica.BackGrounds")
                {
                    if (!t.IsNested)
                    {
                        BackGroundInfoAttribute attr = BackGroundInfoAttribute.GetAttribute(t);
                        // Dictionary.Add throws on a repeated key, so two classes declaring the
                        // same background type make the static constructor fail.
                        BackGroundHelpers.Add(attr.Type, t.GetConstructor(Type.EmptyTypes).Invoke(Type.EmptyTypes) as BackGroundHelper);
                        BackGroundInfoMapper.Add(attr.Type, attr);
                    }
                }
            }
        }
        public static void CallbackUpdate(ref BackGround background)
        {
            if (BackGroundHelpers.ContainsKey(background.Type))
                BackGroundHelpers[background.Type].CallbackUpdate(ref background);
        }
        /// <summary>
        /// The record arrives by value, so anything the helper writes through the ref reaches only
        /// this local copy, not the caller's record.
        /// </summary>
        public static void CallbackCommit(BackGround background)
        {
            if (BackGroundHelpers.ContainsKey(background.Type))
                BackGroundHelpers[background.Type].CallbackCommit(ref background);

        }
        public static void CallbackDraw(BackGround background)
        {
            if (BackGroundHelpers.ContainsKey(background.Type))
                BackGroundHelpers[background.Type].CallbackDraw(ref background,_layer);
        }
        public static void CallbackConstruct(ref BackGround background)
        {
            if (BackGroundHelpers.ContainsKey(background.Type))
                BackGroundHelpers[background.Type].CallbackConstruct(ref background);
        }
        public static void CallbackDestruct(BackGround background)
        {
            if (BackGroundHelpers.ContainsKey(background.Type))
                BackGroundHelpers[background.Type].CallbackDestruct(ref background);
        }
    }
}
