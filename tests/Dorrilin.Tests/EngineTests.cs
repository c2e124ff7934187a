/*
 * Checks the engine through what a game sees of it: Engine.Run hosts each body in a live form,
 * keys are injected through that form's own key handlers, pad input comes from a joystick state
 * attached to the DirectInput manager, and drawing is checked against the last call the device
 * received. Injected input shows in KeyState and KeyStateHit only after the next
 * UpdateDeviceState. The buffer test runs without an engine.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Dorrilin.orzEngine;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using DI = Microsoft.DirectX.DirectInput;
using Xunit;

namespace Dorrilin.Tests
{
    public class EngineTests
    {
        /// <summary>Presses or releases a key through the form's own key events.</summary>
        internal static void Key(Engine engine, Keys key, bool down)
        {
            string name = down ? "OnKeyDown" : "OnKeyUp";
            // Reflection reaches Control's protected OnKeyDown and OnKeyUp, so an injected key
            // goes through the same handlers as a real key press on the form.
            typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(engine.Form, new object[] { new KeyEventArgs(key) });
        }

        [Fact]
        public void RunOpensTheFormAndCallsTheEntryPoint()
        {
            // The flag is checked after Run returns, so the test also fails if Run never calls the
            // body.
            bool ran = false;
            Engine.Run(engine =>
            {
                ran = engine.Form.Visible && engine.DoEvents() && engine.CanRender;
                // Direct mode gives a portrait client area 600 wide and 800 high; Right mode in
                // the next test swaps it to 800 by 600.
                Assert.Equal(new System.Drawing.Size(600, 800), engine.Form.ClientSize);
            }, true, ScreenRotateMode.Direct);
            Assert.True(ran);
        }

        [Fact]
        public void TurnedScreenTurnsTheWindow()
        {
            Engine.Run(engine => Assert.Equal(new System.Drawing.Size(800, 600), engine.Form.ClientSize), true, ScreenRotateMode.Right);
        }

        [Fact]
        public void MappedKeyDrivesKeyStateWithOneHit()
        {
            Engine.Run(engine =>
            {
                engine.UpdateKeyMapping(4, Keys.X);
                Key(engine, Keys.X, true);
                engine.UpdateDeviceState();
                Assert.True(engine.KeyState[4]);
                Assert.True(engine.KeyStateHit[4]);
                Assert.True(engine.KeyPressedOnce(Keys.X));
                // A second update with the key still down keeps the state but clears the hit,
                // which is set only on the update where the key goes down.
                engine.UpdateDeviceState();
                Assert.True(engine.KeyState[4]);
                Assert.False(engine.KeyStateHit[4]);
                Assert.False(engine.KeyPressedOnce(Keys.X));
                Key(engine, Keys.X, false);
                engine.UpdateDeviceState();
                Assert.False(engine.KeyState[4]);
                // Arrow keys drive the direction axes until mapped otherwise.
                Key(engine, Keys.Left, true);
                engine.UpdateDeviceState();
                Assert.True(engine.KeyState[3]);
            }, true, ScreenRotateMode.Direct);
        }

        [Fact]
        public void PadButtonAndStickDriveKeyState()
        {
            Guid pad = Guid.NewGuid();
            byte[] buttons = new byte[128];
            // The pad is attached before Run and detached in finally so that later tests do not
            // see it.
            DI.Manager.Attach(pad, new DI.JoystickState(0, 0, buttons));
            try
            {
                Engine.Run(engine =>
                {
                    engine.UpdatePadMapping(5, 2);
                    // 0x80 marks button 2 as pressed; the state is attached again so the engine
                    // reads the new buttons and the second axis at 1000.
                    buttons[2] = 0x80;
                    DI.Manager.Attach(pad, new DI.JoystickState(0, 1000, buttons));
                    engine.UpdateDeviceState();
                    Assert.True(engine.KeyState[5] && engine.KeyStateHit[5]);
                    // The second axis at 1000 turns on slot 2 and leaves slots 0 and 4 off.
                    Assert.True(engine.KeyState[2]);
                    Assert.False(engine.KeyState[0] || engine.KeyState[4]);
                    engine.UpdateDeviceState();
                    Assert.True(engine.KeyState[5]);
                    Assert.False(engine.KeyStateHit[5]);
                }, true, ScreenRotateMode.Direct);
            }
            finally
            {
                DI.Manager.Detach(pad);
            }
        }

        [Fact]
        public void RegisteredShapeReachesTheDeviceTransformedAndColoured()
        {
            Engine.Run(engine =>
            {
                // The private device is read by reflection to inspect the last vertices and
                // primitive it was given.
                Device device = (Device)typeof(Engine).GetField("_device", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(engine);
                GeometryVertex[] shape = {
                    new GeometryVertex { Position = new Vector2(0, 0) },
                    new GeometryVertex { Position = new Vector2(1, 0) },
                    new GeometryVertex { Position = new Vector2(0, 1) } };
                // Registering a throwaway object first means the handle under test is not the
                // first one issued.
                engine.RegisterDrawObject(new GeometryVertex[1], null, null);
                DrawObjectHandle handle = engine.RegisterDrawObject(shape, new[] { 0, 1, 2 }, new[] { 0, 1 });
                InstanceVertex instance = new InstanceVertex
                {
                    Center = new Vector2(100, 200), Size = new Vector2(10, 10), Rotation = (float)(Math.PI / 2),
                    LineColor = unchecked((int)0xFF00FF00), TriangleColor = unchecked((int)0xFFFF0000)
                };
                // Drawing outside BeginScene throws EngineException.
                Assert.Throws<EngineException>(() => engine.DrawRegisteredObject(handle, new[] { instance }, 0, 1));
                engine.BeginScene();
                engine.DrawRegisteredObject(handle, new[] { instance }, 0, 1);
                // The lines come last: one line, (0,0)-(1,0) scaled by 10, turned a quarter and moved.
                var lines = (CustomVertex.PositionColored[])device.LastVertices;
                Assert.Equal(PrimitiveType.LineList, device.LastPrimitiveType);
                Assert.Equal(1, device.LastPrimitiveCount);
                // Traced: the end (1,0) scales to (10,0), turns to (0,10) and moves to (100,210);
                // the start (0,0) lands on the centre (100,200).
                Assert.Equal(100, lines[0].X, 3);
                Assert.Equal(200, lines[0].Y, 3);
                Assert.Equal(100, lines[1].X, 3);
                Assert.Equal(210, lines[1].Y, 3);
                Assert.Equal(unchecked((int)0xFF00FF00), lines[1].Color);
                engine.EndScene();
                // The packed 0xFFFF0000 equals opaque red's ARGB value.
                Assert.Equal(new ColorValue(1, 0, 0, 1).ToArgb(), instance.TriangleColor);
            }, true, ScreenRotateMode.Direct);
        }

        [Fact]
        public void ArrayBufferGrowsAndGuardsItsIndexer()
        {
            ArrayBuffer<int> buffer = new ArrayBuffer<int>(0);
            buffer.Add(1);
            // Writing at index 1, equal to the length, appends; after AddRange the length is 1 + 1
            // + 3 = 5.
            buffer[1] = 2;
            buffer.AddRange(new[] { 3, 4, 5 });
            Assert.Equal(5, buffer.Length);
            // Capacity has grown past the length to 8 slots.
            Assert.Equal(8, buffer._buffer.Length);
            // Index 7 is inside the capacity but past the length of 5, so the indexer rejects it.
            Assert.Throws<IndexOutOfRangeException>(() => buffer[7] = 9);
            // Resize(2) cuts the content to the first two items.
            buffer.Resize(2);
            Assert.Equal(new[] { 1, 2 }, buffer);
        }
    }
}
