// Stand-in for Managed DirectX 1.1's Direct3D (a renderer): ColorValue is real; the device accepts the
// engine's calls and draws nothing, keeping only the last primitives it was handed.
using System;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public struct ColorValue
    {
        public float Red;
        public float Green;
        public float Blue;
        public float Alpha;

        public ColorValue(float r, float g, float b, float a)
        {
            Red = r;
            Green = g;
            Blue = b;
            Alpha = a;
        }

        public int ToArgb()
        {
            return (Channel(Alpha) << 24) | (Channel(Red) << 16) | (Channel(Green) << 8) | Channel(Blue);
        }

        private static int Channel(float value)
        {
            return (int)(Math.Max(0f, Math.Min(1f, value)) * 255f + 0.5f);
        }
    }

    public enum DeviceType { Hardware = 1 }

    [Flags]
    public enum CreateFlags { SoftwareVertexProcessing = 0x20 }

    public enum SwapEffect { Discard = 1 }

    public enum Format { Unknown = 0, X8R8G8B8 = 22 }

    [Flags]
    public enum ClearFlags { Target = 1 }

    public enum PrimitiveType { PointList = 1, LineList = 2, TriangleList = 4 }

    [Flags]
    public enum VertexFormats { Position = 0x2, Diffuse = 0x40 }

    public struct CustomVertex
    {
        public struct PositionColored
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
            public float X;
            public float Y;
            public float Z;
            public int Color;

            public PositionColored(float xvalue, float yvalue, float zvalue, int c)
            {
                X = xvalue;
                Y = yvalue;
                Z = zvalue;
                Color = c;
            }
        }
    }

    public class PresentParameters
    {
        public bool Windowed;
        public SwapEffect SwapEffect;
        public Format BackBufferFormat;
        public int BackBufferWidth;
        public int BackBufferHeight;
    }

    public sealed class Transforms
    {
        public Matrix World = Matrix.Identity;
        public Matrix View = Matrix.Identity;
        public Matrix Projection = Matrix.Identity;
    }

    public class Device : IDisposable
    {
        public readonly PresentParameters PresentationParameters;
        public readonly Transforms Transform = new Transforms();
        public VertexFormats VertexFormat;

        /// <summary>What the last DrawUserPrimitives call was handed.</summary>
        public PrimitiveType LastPrimitiveType;
        public int LastPrimitiveCount;
        public object LastVertices;

        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags,
            params PresentParameters[] presentationParameters)
        {
            PresentationParameters = presentationParameters[0];
        }

        /// <summary>
        /// Clear, BeginScene, EndScene and Present are empty in this stub, whereas Direct3D clears
        /// the target, opens and closes a scene and shows the back buffer.
        /// </summary>
        public void Clear(ClearFlags flags, int color, float zdepth, int stencil) { }

        public void BeginScene() { }

        public void EndScene() { }

        public void Present() { }

        /// <summary>
        /// This stub only keeps the last call's type, count and vertices and draws nothing, unlike
        /// Direct3D, which renders the primitives.
        /// </summary>
        public void DrawUserPrimitives(PrimitiveType primitiveType, int primitiveCount, object vertexStreamZeroData)
        {
            LastPrimitiveType = primitiveType;
            LastPrimitiveCount = primitiveCount;
            LastVertices = vertexStreamZeroData;
        }

        public void Dispose() { }
    }
}
