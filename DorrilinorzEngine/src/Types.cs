/*
 * Declares the engine's shared types: the entry delegate Run calls, the screen rotation and engine
 * state enums, the vertex structs for immediate and registered drawing, and a helper for a
 * struct's marshalled size.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Dorrilin.orzEngine {

	/*Engine.Runに渡すゲーム本体の入口。*/
	public delegate void EntryPoint(Engine engine);

	/*ArrayBuffer.ForEachで要素を参照渡しで処理する関数。*/
	public delegate void Proc<T>(ref T item, int index);

	/*画面の向き。Right/Leftは縦置きのモニタ用に論理画面を90度回す。*/
	public enum ScreenRotateMode { Direct, Right, Left }

	/*Engineの内部状態。*/
	public enum EngineState { Initializing, Ready, InScene, Disposed }

	/*Win32のMSG構造体。*/
	[StructLayout(LayoutKind.Sequential)]
	public struct Win32MSG {
		public IntPtr WindowHandle;
		public int Message;
		public IntPtr WParam;
		public IntPtr LParam;
		public uint Time;
		public int PointX;
		public int PointY;
	}

	public struct Rectangle {
		public float X;
		public float Y;
		public float Width;
		public float Height;

		public static readonly Rectangle Empty = new Rectangle();

		public Rectangle(float x, float y, float width, float height) {
			X = x; Y = y; Width = width; Height = height;
		}
	}

	/*色付きの頂点。論理画面の座標で描画される。*/
	public struct Vertex {
		public Vector2 Position;
		public ColorValue Color;
	}

	/*RegisterDrawObjectで登録する図形の頂点。*/
	public struct GeometryVertex {
		public Vector2 Position;
	}

	/*登録済みの図形を一つ描くための情報。色はARGB。*/
	public struct InstanceVertex {
		/// <summary>
		/// DrawRegisteredObject scales the geometry by Size, rotates it by Rotation radians and
		/// moves it to Center, then fills triangles with TriangleColor and draws lines with
		/// LineColor.
		/// </summary>
		public Vector2 Center;
		public Vector2 Size;
		public float Rotation;
		public int LineColor;
		public int TriangleColor;
	}

	public static class orzUtil {
		public static int SizeOf<T>() where T : struct {
			// Gives the unmanaged size, which can differ from the managed one.
			return Marshal.SizeOf(typeof(T));
		}
	}
}
