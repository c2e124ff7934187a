/*
 * Runs the game-over screen as a coroutine. Each loop turn waits for the next frame time and skips
 * drawing while the device can't render or the window lacks focus. Otherwise it draws the text for
 * the reason, presents the frame and yields itself. Pressing the Next action stops the music and
 * yields a new Title scene. Only the OutOfMemoryException reason draws any text; other reasons
 * show a plain cleared screen.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;

using Microsoft;
using Microsoft.DirectX.Direct3D;

namespace Dorrilin.Historica
{
	/// <summary>
	/// ゲームオーバー画面
	/// </summary>
	public sealed class GameOver : Scene
	{
        readonly GameOverReason _reason;

        public GameOver(orzEngine.Engine engine, GameOverReason reason)
            : base(engine)
        {
            _reason = reason;
        }

		/// <summary>
		///  ゲームオーバー画面の主な処理
		/// </summary>
		public override IEnumerable<Scene> MainLoop()
		{
			DrawLayer layer = new DrawLayer(Engine);
			DrawHelper drawer = DrawHelper.Instance;

			// Forces one full (generation 2) collection before the loop starts.
			GC.Collect(2);

			// 経過時間
			double time = 0.0;
			int frame = 0;
			
			GameOverReason reason = _reason;

			GameHelper.GetMaxScore();

			while (Engine.DoEvents())
			{
				// frame counts loop turns, including turns that draw nothing, so the blink rate
				// follows the loop rate.
				frame++;

				if (TryWaitForNextTiming(time, out time))
				{
					Engine.UpdateDeviceState();
					
					if (Engine.CanRender == false)
						continue;
					if (Engine.Form.Focused == false)
					{
						// Sleepで処理を止めないと謎のフリーズが発生する
						Thread.Sleep(100);
						continue;
					}

					if (GetKeyHitState(GameActions.Next))
					{
                        audio.AudioController.StopBGM();
						yield return new Title(Engine);
					}


					Engine.Clear(new ColorValue(0.0f, 0.0f, 0.2f, 1.0f));

					Engine.BeginScene();

					layer.Clear();

					// RatioChar swings between 0.6 and 1.0. It starts near 0.8 and completes a
					// cycle every 2π / 0.05 ≈ 126 turns.
					float RatioChar = (float)(0.8 + 0.2 * Math.Sin(0.05f * frame));

					switch (reason)
					{
					case GameOverReason.OutOfMemoryException:
						{
							//タイトル「ABORTED BY EXCEPTION」
							DrawStringInfo info = new DrawStringInfo();
							info.Type = DrawStringInfo.SizeType.BoundBox;

							info.Geometry = new System.Drawing.RectangleF(300, 500, 600, 100);
							info.Color = new ColorValue(1, 1, 0.5f, 1);
							info.Font = Font.GetFont("angular");
							info.String = "ABORTED BY EXCEPTION";

							// The point returned for the title sets the second line's box 300
							// below that point's Y.
							PointF pos = drawer.DrawString(info, layer);
							info.Geometry = new System.Drawing.RectangleF(200, pos.Y + 300, 800, 100);
							info.Color = new ColorValue(1, 0.8f, 0.6f, 1);
							info.Color.Alpha *= RatioChar;
							info.String = "OutOfMemoryException";

							drawer.DrawString(info, layer);

							info.Type = DrawStringInfo.SizeType.BoundBox;
							info.Geometry = new System.Drawing.RectangleF(200, 1200, 800, 50);
							info.Color = new ColorValue(1, 0.8f, 0.6f, 1);
							info.Color.Alpha *= RatioChar;
							// ButtonNext is shown plus one, so a stored 0 prints as BUTTON 1.
							info.String = string.Format("PRESS BUTTON {0} TO GO TITLE", Settings.Instance.ButtonNext + 1);
							
							drawer.DrawString(info, layer);
						}
						break;
					}

					layer.Draw();
					
					Engine.DrawScreenBlank(new ColorValue(0, 0, 0, 1.0f));
					Engine.EndScene();

					audio.AudioController.MainLoop();

					Engine.Present();

					yield return this;
				}
			}
		}
	}
}
