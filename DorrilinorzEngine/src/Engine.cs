/*
 * Hosts the game: Run builds one Engine, which opens the window, creates a Direct3D device whose
 * projection fits the 1200×1600 logical screen into the back buffer, and takes the first attached
 * game controller if there is one, then passes the engine to the entry delegate and disposes the
 * window however that returns. Form key events fill the held and just-pressed key sets between
 * frames, and UpdateDeviceState folds them and the pad into the eight KeyState and KeyStateHit
 * slots, comparing against its own previous call. Drawing keeps a state order: BeginScene moves
 * Ready to InScene, every draw call requires InScene, EndScene returns to Ready, and Present
 * requires Ready. Plain vertex lists are converted for each call, while shapes given to
 * RegisterDrawObject are kept in shared vertex and index lists and transformed on the CPU for
 * every instance drawn.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using DI = Microsoft.DirectX.DirectInput;

namespace Dorrilin.orzEngine {

	/*ウィンドウ、Direct3Dデバイス、入力をまとめるエンジン本体。Runで一つだけ作られる。*/
	public class Engine : System.ComponentModel.Component {

		/*論理画面の大きさ。ゲームは常にこの座標で描く。*/
		private const float LogicalWidth = 1200f, LogicalHeight = 1600f;
		/// <summary>
		/// Eight input slots: 0 to 3 are up, right, down and left for both the default keys and the
		/// pad stick, and 4 to 7 read only the keys and pad buttons set with UpdateKeyMapping and
		/// UpdatePadMapping.
		/// </summary>
		private const int NumAxes = 8;
		/*パッドの軸はSetRangeで-1000..1000にし、この値を超えたら入力とする。*/
		private const int AxisThreshold = 500;

		/// <summary>
		/// Set by the constructor before anything can fail, so it refers to the latest engine
		/// built, even one whose startup threw.
		/// </summary>
		internal static Engine __instance;
		/// <summary>
		/// Checked by BeginScene, EndScene, Present and every draw call; CanRender compares it with
		/// &gt;=, so it relies on the enum's declared order.
		/// </summary>
		internal EngineState _state = EngineState.Initializing;

		private readonly orzForm _form;
		private Device _device;
		private readonly ScreenRotateMode _rotate;
		private DI.Device _pad;

		/// <summary>
		/// Whether each slot was held at the last UpdateDeviceState; KeyStateHit is true only on
		/// the update where a slot went from released to held.
		/// </summary>
		public readonly bool[] KeyState = new bool[NumAxes];
		public readonly bool[] KeyStateHit = new bool[NumAxes];
		private readonly Keys[] _keyMapping = new Keys[NumAxes] { Keys.Up, Keys.Right, Keys.Down, Keys.Left, Keys.None, Keys.None, Keys.None, Keys.None };
		private readonly int[] _padMapping = new int[NumAxes] { -1, -1, -1, -1, -1, -1, -1, -1 };
		/// <summary>
		/// _keysHeld is the keys down right now, _keysDown the keys that went down since the last
		/// update, and _keysDownOnce the copy of _keysDown that the last update kept for
		/// KeyPressedOnce.
		/// </summary>
		private readonly HashSet<Keys> _keysHeld = new HashSet<Keys>();
		private readonly HashSet<Keys> _keysDown = new HashSet<Keys>();
		private HashSet<Keys> _keysDownOnce = new HashSet<Keys>();

		/*RegisterDrawObjectで登録された図形の頂点とインデックス。*/
		private readonly List<GeometryVertex> _geometry = new List<GeometryVertex>();
		private readonly List<int> _indices = new List<int>();

		public static void Run(EntryPoint entry, bool windowed, ScreenRotateMode rotate) {
			// If device creation fails, the constructor has already disposed the form and
			// rethrown, so the try block is never entered.
			Engine engine = new Engine(windowed, rotate);
			try {
				engine._form.Show();
				// Control stays in the game's entry until it returns; the finally block then ends
				// the engine along with the window.
				entry(engine);
			} finally {
				// The form disposes the engine along with its components.
				engine._form.Dispose();
			}
		}

		private Engine(bool windowed, ScreenRotateMode rotate) {
			__instance = this;
			_rotate = rotate;
			// The size set next on the form is 600×800 for Direct and 800×600 when the screen is
			// turned.
			_form = new orzForm(this);
			// The window shows the logical screen at half size, turned as the monitor is.
			_form.ClientSize = rotate == ScreenRotateMode.Direct ?
				new System.Drawing.Size((int)LogicalWidth / 2, (int)LogicalHeight / 2) :
				new System.Drawing.Size((int)LogicalHeight / 2, (int)LogicalWidth / 2);
			_form.KeyDown += delegate(object sender, KeyEventArgs e) {
				// Add returns false for auto-repeated KeyDown events of a key already held, so
				// _keysDown gets only the first press.
				if (_keysHeld.Add(e.KeyCode)) _keysDown.Add(e.KeyCode);
			};
			_form.KeyUp += delegate(object sender, KeyEventArgs e) { _keysHeld.Remove(e.KeyCode); };

			PresentParameters pp = new PresentParameters();
			pp.Windowed = windowed;
			pp.SwapEffect = SwapEffect.Discard;
			// A windowed back buffer matches the client area, such as 600×800; full screen takes
			// the primary monitor's resolution, and the projection fits the logical screen into
			// either.
			pp.BackBufferWidth = windowed ? _form.ClientSize.Width : Screen.PrimaryScreen.Bounds.Width;
			pp.BackBufferHeight = windowed ? _form.ClientSize.Height : Screen.PrimaryScreen.Bounds.Height;
			// In windowed mode Unknown lets Direct3D use the desktop's format, while full screen
			// needs an explicit one.
			pp.BackBufferFormat = windowed ? Format.Unknown : Format.X8R8G8B8;
			try {
				_device = new Device(0, DeviceType.Hardware, _form, CreateFlags.SoftwareVertexProcessing, pp);
			} catch (Exception e) {
				_form.Dispose();
				// _state is still Initializing here, so the exception records that startup had not
				// finished.
				throw new EngineException("Direct3Dデバイスを作成できません。", e, _state);
			}
			// Every draw call hands the device CustomVertex.PositionColored data, so the format is
			// set once.
			_device.VertexFormat = CustomVertex.PositionColored.Format;
			_device.Transform.Projection = CreateProjection(pp.BackBufferWidth, pp.BackBufferHeight);

			// Only the first attached controller is used, since the loop breaks after setting it
			// up; with none, _pad stays null and UpdateDeviceState reads the keyboard only.
			foreach (DI.DeviceInstance instance in DI.Manager.GetDevices(DI.DeviceClass.GameControl, DI.EnumDevicesFlags.AttachedOnly)) {
				_pad = new DI.Device(instance.InstanceGuid);
				_pad.SetDataFormat(DI.DeviceDataFormat.Joystick);
				_pad.SetCooperativeLevel(_form, DI.CooperativeLevelFlags.NonExclusive | DI.CooperativeLevelFlags.Background);
				// With axes reported in -1000..1000, AxisThreshold 500 means the stick is pushed
				// past half way.
				_pad.Properties.SetRange(DI.ParameterHow.ByDevice, 0, new DI.InputRange(-1000, 1000));
				_pad.Acquire();
				break;
			}
			_state = EngineState.Ready;
		}

		/*論理画面を縦横比を保ったままバックバッファの中央に写す。Right/Leftは右/左に90度回す。*/
		private Matrix CreateProjection(int bufferWidth, int bufferHeight) {
			bool turned = _rotate != ScreenRotateMode.Direct;
			float shownWidth = turned ? LogicalHeight : LogicalWidth;
			float shownHeight = turned ? LogicalWidth : LogicalHeight;
			// Pixels per logical unit, keeping the aspect ratio: Direct into 1920×1080 gives
			// min(1.6, 0.675) = 0.675, so the logical screen covers 810×1080 pixels.
			float scale = Math.Min(bufferWidth / shownWidth, bufferHeight / shownHeight);
			// Clip space spans 2 across the buffer, so with 0.675 and 1920×1080, sx ≈ 0.000703 and
			// sy = 0.00125.
			float sx = 2 * scale / bufferWidth, sy = 2 * scale / bufferHeight;
			// clip.X = a * x + b * y, clip.Y = c * x + d * y, with x and y taken from the screen's centre.
			float a = 0, b = 0, c = 0, d = 0;
			switch (_rotate) {
				case ScreenRotateMode.Direct: a = sx; d = -sy; break;
				case ScreenRotateMode.Right: b = -sx; c = -sy; break;
				case ScreenRotateMode.Left: b = sx; c = sy; break;
			}
			Matrix m = Matrix.Identity;
			// Direct3D multiplies row vectors by the matrix, so x's coefficients go in the first
			// row and y's in the second.
			m.M11 = a; m.M12 = c;
			m.M21 = b; m.M22 = d;
			// These offsets move the logical centre (600, 800) to the clip origin: in the Direct
			// example M41 ≈ -0.422 and M42 = 1, so logical (0, 0) lands on the top edge, 405
			// pixels left of centre.
			m.M41 = -(a * LogicalWidth + b * LogicalHeight) / 2;
			m.M42 = -(c * LogicalWidth + d * LogicalHeight) / 2;
			return m;
		}

		public orzForm Form {
			get { return _form; }
		}

		public bool DoEvents() {
			// A disposed form ends the loop; otherwise pending window messages are pumped and
			// orzForm.ProcessMessage's answer is returned.
			if (_form.IsDisposed) return false;
			Application.DoEvents();
			return _form.ProcessMessage();
		}

		public bool CanRender {
			// The state test admits Ready and InScene; Dispose nulls _device, and a minimized
			// window also gives false.
			get { return _state >= EngineState.Ready && _device != null && _form.WindowState != FormWindowState.Minimized; }
		}

		#region 入力

		public bool KeyPressed(Keys key) {
			// Read straight from the form's key events, so it does not wait for UpdateDeviceState.
			return _keysHeld.Contains(key);
		}

		/*前回のUpdateDeviceStateまでの間に押されたかどうか。*/
		public bool KeyPressedOnce(Keys key) {
			// Stays true for the whole frame after the update, even if the key was already
			// released before it.
			return _keysDownOnce.Contains(key);
		}

		public void UpdateKeyMapping(uint axis, Keys key) {
			// axis must be below NumAxes or the index throws; Keys.None turns the keyboard off for
			// that slot.
			_keyMapping[axis] = key;
		}

		public void UpdatePadMapping(uint axis, int button) {
			// Slots 0 to 3 never read this; a negative or out-of-range button index means no pad
			// button for the slot.
			_padMapping[axis] = button;
		}

		public void UpdateDeviceState() {
			// Without a pad, pad keeps its default and buttons stays null, and both are read only
			// when hasPad is set.
			bool hasPad = false;
			DI.JoystickState pad = new DI.JoystickState();
			byte[] buttons = null;
			if (_pad != null) {
				_pad.Poll();
				pad = _pad.CurrentJoystickState;
				buttons = pad.GetButtons();
				hasPad = true;
			}
			for (int axis = 0; axis < NumAxes; axis++) {
				// A key pressed and released between two updates still counts for one update.
				Keys key = _keyMapping[axis];
				// Checking _keysDown as well is what gives that: a release takes the key out of
				// _keysHeld but not out of _keysDown.
				bool held = key != Keys.None && (_keysHeld.Contains(key) || _keysDown.Contains(key));
				if (hasPad) {
					switch (axis) {
						// Stick Y is negative upward, so a stick at (0, -800) holds slot 0 only,
						// and one at (600, 600) holds slots 1 and 2.
						case 0: held |= pad.Y < -AxisThreshold; break;
						case 1: held |= pad.X > AxisThreshold; break;
						case 2: held |= pad.Y > AxisThreshold; break;
						case 3: held |= pad.X < -AxisThreshold; break;
						default:
							int button = _padMapping[axis];
							// DirectInput sets the high bit, 0x80, of a button's byte while it is
							// down.
							held |= button >= 0 && button < buttons.Length && (buttons[button] & 0x80) != 0;
							break;
					}
				}
				// A rising edge: held now and released at the last update gives true, and the next
				// update, still held, gives false.
				KeyStateHit[axis] = held && !KeyState[axis];
				KeyState[axis] = held;
			}
			// A new set is made so KeyPressedOnce keeps this frame's presses while _keysDown
			// starts collecting the next frame's.
			_keysDownOnce = new HashSet<Keys>(_keysDown);
			_keysDown.Clear();
		}

		#endregion

		#region 描画

		public void Clear(ColorValue color) {
			// Only the render target is cleared, so the depth 1.0 and stencil 0 arguments are
			// unused.
			_device.Clear(ClearFlags.Target, color.ToArgb(), 1.0f, 0);
		}

		public void BeginScene() {
			// A second BeginScene without EndScene throws, since the state is then InScene.
			if (_state != EngineState.Ready) throw new EngineException("BeginSceneはシーンの外で呼び出してください。");
			_device.BeginScene();
			_state = EngineState.InScene;
		}

		public void EndScene() {
			CheckInScene();
			_device.EndScene();
			_state = EngineState.Ready;
		}

		/*描画結果を画面に出す。出せたときはtrue。*/
		public bool Present() {
			// Returns true whenever it does not throw.
			if (_state != EngineState.Ready) throw new EngineException("Presentはシーンの外で呼び出してください。");
			_device.Present();
			return true;
		}

		private void CheckInScene() {
			if (_state != EngineState.InScene) throw new EngineException("BeginSceneとEndSceneの間で呼び出してください。");
		}

		public void DrawTriangleList(ArrayBuffer<Vertex> vertices) {
			DrawList(PrimitiveType.TriangleList, vertices, 3);
		}

		public void DrawLineList(ArrayBuffer<Vertex> vertices) {
			DrawList(PrimitiveType.LineList, vertices, 2);
		}

		public void DrawPointList(ArrayBuffer<Vertex> vertices) {
			DrawList(PrimitiveType.PointList, vertices, 1);
		}

		private void DrawList(PrimitiveType type, ArrayBuffer<Vertex> vertices, int verticesPerPrimitive) {
			CheckInScene();
			// Integer division drops a trailing partial primitive: 7 vertices in a line list draw
			// 3 lines from the first 6, and fewer than one primitive draws nothing.
			int count = vertices.Length / verticesPerPrimitive;
			if (count == 0) return;
			CustomVertex.PositionColored[] data = new CustomVertex.PositionColored[count * verticesPerPrimitive];
			for (int i = 0; i < data.Length; i++) {
				// Reads the buffer's backing array directly, copying only the first count ×
				// verticesPerPrimitive entries.
				Vertex v = vertices._buffer[i];
				// Z is fixed at 0 and the colour is packed to ARGB; the projection maps the
				// logical x and y.
				data[i] = new CustomVertex.PositionColored(v.Position.X, v.Position.Y, 0f, v.Color.ToArgb());
			}
			_device.DrawUserPrimitives(type, count, data);
		}

		/*図形を登録する。三角形・直線それぞれ、インデックスが無ければその部分はnull。*/
		public DrawObjectHandle RegisterDrawObject(GeometryVertex[] vertices, int[] triangleIndices, int[] lineIndices) {
			// Indices stay relative to this object's own vertices, and baseVertex records where
			// those begin in the shared list.
			int baseVertex = _geometry.Count;
			_geometry.AddRange(vertices);
			// Triangle and line indices each get their own range in the shared index list, and
			// either may be null without affecting the other.
			return new DrawObjectHandle(AddIndices(baseVertex, vertices.Length, lineIndices, 2), AddIndices(baseVertex, vertices.Length, triangleIndices, 3));
		}

		private DrawIndexedPrimitiveData? AddIndices(int baseVertex, int numVertices, int[] indices, int indicesPerPrimitive) {
			// Fewer indices than one primitive gives null, so that kind is skipped when drawing;
			// surplus indices are stored but not drawn, as 7 triangle indices make 2 triangles.
			if (indices == null || indices.Length < indicesPerPrimitive) return null;
			int start = _indices.Count;
			_indices.AddRange(indices);
			return new DrawIndexedPrimitiveData(baseVertex, 0, numVertices, start, indices.Length / indicesPerPrimitive);
		}

		/*登録済みの図形をインスタンスごとに拡大・回転・移動して描く。*/
		public void DrawRegisteredObject(DrawObjectHandle handle, InstanceVertex[] instances, int start, int count) {
			CheckInScene();
			// Triangles go first, so lines of the same instances are drawn over the fills.
			if (handle.TriangleData.HasValue)
				DrawInstances(PrimitiveType.TriangleList, handle.TriangleData.Value, 3, instances, start, count, true);
			if (handle.LineData.HasValue)
				DrawInstances(PrimitiveType.LineList, handle.LineData.Value, 2, instances, start, count, false);
		}

		private void DrawInstances(PrimitiveType type, DrawIndexedPrimitiveData data, int indicesPerPrimitive,
			InstanceVertex[] instances, int start, int count, bool triangles) {
			int numIndices = data.NumPrimitives * indicesPerPrimitive;
			// Indexed geometry is expanded into a flat list: a square of 2 triangles drawn for 10
			// instances gives 6 × 10 = 60 vertices in one call.
			CustomVertex.PositionColored[] result = new CustomVertex.PositionColored[numIndices * count];
			int n = 0;
			for (int i = start; i < start + count; i++) {
				InstanceVertex inst = instances[i];
				// Scales by Size about the origin, rotates by Rotation radians about the origin,
				// then moves to Center, so geometry is given around (0, 0).
				Matrix m = Matrix.Transformation2D(Vector2.Empty, 0, inst.Size, Vector2.Empty, inst.Rotation, inst.Center);
				int color = triangles ? inst.TriangleColor : inst.LineColor;
				for (int j = 0; j < numIndices; j++) {
					// Stored index values are offsets from BaseVertexIndex, as RegisterDrawObject
					// recorded them.
					Vector2 p = Vector2.TransformCoordinate(_geometry[data.BaseVertexIndex + _indices[data.StartIndex + j]].Position, m);
					result[n++] = new CustomVertex.PositionColored(p.X, p.Y, 0f, color);
				}
			}
			// With count 0 the array is empty and no draw call is made.
			if (count > 0) _device.DrawUserPrimitives(type, data.NumPrimitives * count, result);
		}

		/*論理画面の外側を指定の色で塗りつぶす。*/
		public void DrawScreenBlank(ColorValue color) {
			// far pushes the bands past any visible edge; since the projection keeps the aspect
			// ratio, the margins to hide lie left and right or above and below the logical screen.
			const float far = 100000f;
			// Four quads of six vertices each fill the 24 slots.
			ArrayBuffer<Vertex> quads = new ArrayBuffer<Vertex>(24);
			// The left and right bands run the full height, so the top and bottom bands only need
			// to span x 0 to 1200.
			AddQuad(quads, -far, -far, 0, LogicalHeight + far, color);
			AddQuad(quads, LogicalWidth, -far, LogicalWidth + far, LogicalHeight + far, color);
			AddQuad(quads, 0, -far, LogicalWidth, 0, color);
			AddQuad(quads, 0, LogicalHeight, LogicalWidth, LogicalHeight + far, color);
			DrawTriangleList(quads);
		}

		private static void AddQuad(ArrayBuffer<Vertex> buffer, float left, float top, float right, float bottom, ColorValue color) {
			// Two triangles sharing the top-right to bottom-left diagonal cover the rectangle.
			Vector2[] corners = { new Vector2(left, top), new Vector2(right, top), new Vector2(left, bottom),
				new Vector2(right, top), new Vector2(right, bottom), new Vector2(left, bottom) };
			foreach (Vector2 p in corners) {
				Vertex v = new Vertex();
				v.Position = p;
				v.Color = color;
				buffer.Add(v);
			}
		}

		#endregion

		/// <summary>
		/// Run reaches this through the form's disposal; the devices are released only when
		/// disposing is true, but the state becomes Disposed either way.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (_device != null) _device.Dispose();
				if (_pad != null) _pad.Dispose();
				_device = null;
				_pad = null;
			}
			_state = EngineState.Disposed;
			base.Dispose(disposing);
		}
	}
}
