/*
 * Shows a score popup for 60 frames. Value and Ratio live in the effect's Int6 and Int7 slots.
 * Commit drops the effect once Age reaches 60, and Draw prints the text below the position by an
 * amount that grows with the stage loop count, fading near the end.
 */
using Microsoft.DirectX;
using System.Drawing;

using Microsoft.DirectX.Direct3D;


namespace Dorrilin.Historica.Effects
{
	[EffectInfo(EffectType.AddScore, @"Particle.xml")]
	public sealed class AddScore : EffectHelper
	{
		public int Value
		{
			get { return _effect.Int6; }
			set { _effect.Int6 = value; }
		}

		public int Ratio
		{
			get { return _effect.Int7; }
			set { _effect.Int7 = value; }
		}
		
		public override void Update() { }

		public override CommitResult Commit()
		{
			if (Age == 60)
				return CommitResult.DropByEscape;
			return CommitResult.ContinueExisting;
		}

		public override void Draw(ShapeRenderer sr)
		{
			Vector2 pos = Position + new Vector2(0, GameHelper.GetStage().LoopCount * TextParam.Get<float>("自機.周回ごとのY移動距離"));

			// Alpha stays at 0.5 through Age 50 and then falls by 0.05 per frame, so Age 55 gives
			// 0.5 × 0.5 = 0.25.
			float alpha = 0.5f * (Age > 50 ? (1.0f - (Age - 50) * 0.1f) : 1.0f);

			ColorValue color = new ColorValue(1.0f, 1.0f, 1.0f, alpha);

			DrawHelper drawer = DrawHelper.Instance;

			// 得点の表示
			// ※　10のべき乗でないと今のところここの表示方法ではうまく表現できない
			if (Ratio == 100)
			{
				// A Ratio of 100 prints only Value in a larger box. Otherwise Value 300 with Ratio
				// 5 prints "300x0.5" in a smaller box.
				drawer.DrawString(
					new DrawStringInfo(new RectangleF(pos.X - 54, pos.Y - 21, 45, 45), string.Format("{0}", Value), color), sr._layer);
			}
			else {
				drawer.DrawString(
					new DrawStringInfo(new RectangleF(pos.X - 18, pos.Y - 7, 15, 15), string.Format("{0}x0.{1}", Value, Ratio), color), sr._layer);
			}
		}
	}
}
