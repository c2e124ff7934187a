/*
 * A single debug overlay: StepFrame turns function-key presses into toggles and a pause with
 * single stepping, UpdateValue and AddMessage collect named values and a capped log, and Draw
 * renders them on its own DrawLayer. Init must run before these are used, since they read Engine
 * and DrawLayer.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using System.Drawing;
using Dorrilin.orzEngine;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;


namespace Dorrilin.Historica
{
    public class Debugger
    {
        public static Debugger Instance
		{
			get
			{
				if (_debugger == null)
                    _debugger = new Debugger();
				return _debugger;
			}
		}

        public DrawLayer DrawLayer;
        public bool ShowCollisions = false;
        private static Debugger _debugger;
        private Queue<string> _messages = new Queue<string>();
        private int _messageMax = 40;
        private Dictionary<string, string> _values = new Dictionary<string, string>();
        private bool SystemPaused = false;
        private bool ShowParameters = false;
        private Engine Engine;
        public bool DebugEnabled = false;

        /// <summary>
        /// True only while F3 is held and debugging is on. DebugEnabled is tested first, so Engine
        /// is not touched while debugging is off.
        /// </summary>
        public bool FrameSkip { get { return DebugEnabled && Engine.KeyPressed(Keys.F3); } }

        private Debugger()
        {
        }

        public void Init(Engine engine)
        {
            Engine = engine;
            DrawLayer = new DrawLayer(engine);
        }

        public void AddMessage(string message)
        {
            _messages.Enqueue(message);
            
            // Trims from the front, so after the 41st message only the 40 newest remain, oldest
            // first.
            while (_messages.Count > _messageMax)
                _messages.Dequeue();
        }
        public void UpdateValue(string name, float value)
        {
            _values[name] = string.Format("{0}", value);
        }
        public void UpdateValue(string name, int value)
        {
            _values[name] = string.Format("{0}", value);
        }
        public void UpdateValue(string name, string value)
        {
            _values[name] = value;
        }
        /// <summary>
        /// Returns whether the game should advance this frame. The F1, F2 and F4 toggles are
        /// applied first. While paused, a frame runs only when F5 is pressed that frame, which
        /// gives single stepping.
        /// </summary>
        public bool StepFrame()
        {
            if (!DebugEnabled)
                return true;
            if (Engine.KeyPressedOnce(Keys.F1))
                ShowCollisions = !ShowCollisions;
            if (Engine.KeyPressedOnce(Keys.F2))
                ShowParameters = !ShowParameters;
            if (Engine.KeyPressedOnce(Keys.F4))
                SystemPaused = !SystemPaused;
            return !SystemPaused || Engine.KeyPressedOnce(Keys.F5);
        }
        /// <summary>
        /// Draws a translucent dark copy 3 units right and down as a shadow, then the grey text at
        /// the original spot, leaving Geometry where it started.
        /// </summary>
        private void DrawString(DrawStringInfo info)
        {
            info.Geometry.X += 3;
            info.Geometry.Y += 3;
            info.Color = new ColorValue(0, 0, 0, 0.4f);
            DrawHelper.Instance.DrawString(info, DrawLayer);
            info.Geometry.X -= 3;
            info.Geometry.Y -= 3;
            info.Color = new ColorValue(0.7f, 0.7f, 0.7f, 0.4f);
            DrawHelper.Instance.DrawString(info, DrawLayer);
        }

        /// <summary>
        /// Lists values from y = 50 and the message log from y = 650, both 20 units per line, with
        /// the log in queue order.
        /// </summary>
        private void DrawParameters()
        {
            DrawStringInfo info = new DrawStringInfo();
            info.Font = Font.GetFont("angular");
            info.Type = DrawStringInfo.SizeType.Scale;
            info.Geometry = new RectangleF(20, 50, 20, 20);
            foreach (string key in _values.Keys)
            {
                info.String = string.Format("{0}: {1}", key, _values[key]);
                DrawString(info);
                info.Geometry.Y += 20;
            }
            info.Geometry = new RectangleF(20, 650, 20, 20);
            foreach (string msg in _messages)
            {
                info.String = msg;
                DrawString(info);
                info.Geometry.Y += 20;
            }
        }

        public void Draw()
        {
            // Every enabled frame the layer is drawn and then cleared, so queued text shows once
            // and does not pile up.
            if (DrawLayer == null || !DebugEnabled) return;
            if (ShowParameters) DrawParameters();
            DrawLayer.Draw();
            DrawLayer.Clear();
        }
    }
}
