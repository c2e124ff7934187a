/*
 * Attribute put on an enemy class to record its EnemyType, a name taken from the enum member's
 * name and a shape file name, plus a helper that reads the attribute back from a Type.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Dorrilin
{
    namespace Historica
    {
        [global::System.AttributeUsage(global::System.AttributeTargets.Class,
       AllowMultiple = false, Inherited = true)]
        public sealed class EnemyInfoAttribute : Attribute
        {
            public readonly EnemyType Type;
            public readonly string Name;
            public readonly string ShapeName;

            /// <summary>
            /// Name is not passed in; it always equals Type.ToString(), for example the member name
            /// of the given enum value.
            /// </summary>
            public EnemyInfoAttribute(EnemyType Type, string ShapeName)
            {
                this.Type = Type;
                this.Name = Type.ToString();
                this.ShapeName = ShapeName;
            }

            /// <summary>
            /// Uses inherit false, so only an attribute placed directly on t is found, not one
            /// declared on a base class; returns null when t has none.
            /// </summary>
            public static EnemyInfoAttribute GetAttribute(Type t)
            {
                Object[] obj = t.GetCustomAttributes(typeof(EnemyInfoAttribute), false);

                if (obj.Length > 0)
                {
                    return obj[0] as EnemyInfoAttribute;
                }

                return null;
            }
        }
    }
}
