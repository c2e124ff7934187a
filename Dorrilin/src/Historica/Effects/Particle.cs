/*
 * A short-lived line effect: it moves by its velocity each frame and draws a segment from its
 * position back one velocity step, fading as it ages.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;



namespace Dorrilin.Historica.Effects {
	[EffectInfo(EffectType.Particle, "Particle.xml")]
	public sealed class Particle : EffectHelper {
		public override void Update() {
			Position += Velocity;
		}

		public override CommitResult Commit() {
			// The particle lives 10 frames, ages 0 through 9. The check is exact equality, so Age
			// must reach exactly 10.
			if (Age == 10) return CommitResult.DropByEscape;
			return CommitResult.ContinueExisting;
		}

		public override void Draw(ShapeRenderer sr) {
			// Alpha falls linearly from 0.7 at age 0 to 0.07 at age 9.
			float alpha = 0.7f * (10 - Age) / 10;
			Vector2 pos = Position + new Vector2(0, GameHelper.GetStage().LoopCount * TextParam.Get<float>("自機.周回ごとのY移動距離"));
			ColorValue lineColor = IsGhost ? TextParam.Get<ColorValue>("自機弾.ゴースト線の色") : TextParam.Get<ColorValue>("自機弾.線の色");
			lineColor.Alpha *= alpha;

			DrawHelper dh = DrawHelper.Instance;
			dh.DrawLine(sr._layer, pos, pos - Velocity, lineColor);
		}
	}
}
