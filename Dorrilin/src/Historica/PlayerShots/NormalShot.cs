/*
 * A player shot that flies straight: a live shot moves by its velocity, and a ghost shot follows
 * UpdateGhost and is parked far off-screen when that returns false. When its Attack falls to zero
 * or below, it spawns five particles and, unless it is a ghost, plays a hit sound.
 */
using Dorrilin.Historica.Effects;
using Microsoft.DirectX;
using Dorrilin.Util;
using Dorrilin.audio;

namespace Dorrilin.Historica.PlayerShots {
	[PlayerShotInfo(PlayerShotType.NormalShot, "PlayerShot.xml")]
	public sealed class NormalShot : PlayerShotHelper {
		public override void Update() {
			if (IsGhost) {
				if (!UpdateGhost()) {
					Position = new Vector2(-10000, -10000);
					return;
				}
			} else {
				Position += Velocity;
			}
		}

		public override void SetCollision() {
			AddCollision(Position, 10f, 30f);
		}

		public void AddParticle() {
			for (int i = 0; i < 5; i++) {
				// Each particle heads along Direction plus a random 0.95 to 1.05, and starts half
				// a velocity step back, offset by length 10 at a random angle from 0 to 2.
				float dir = Direction + GameHelper.randVisual.NextFloat(0.95f, 1.05f);
				Particle e = new Particle();
				e.Position = Position - Velocity * 0.5f + Util.RectVector(GameHelper.randVisual.NextFloat(0f, 2f), 10f);
				e.Velocity = Util.RectVector(dir, Speed);
				GameHelper.AddNewEffect(EffectType.Particle, ref (e._effect));
			}
		}
		public override CommitResult Commit() {
			// The hit check runs before the screen check, so a shot that hits while off-screen
			// still ends as DropByCrash.
			if (Attack <= 0) {
				AddParticle();
				if (!IsGhost) AudioController.PlaySE("自機ショットHit", 100);
				return CommitResult.DropByCrash;
			}
			if (!InScreen()) {
				return CommitResult.DropByEscape;
			}
			return CommitResult.ContinueExisting;
		}

		public override void Draw(ShapeRenderer sr) {
			Vector2 pos = Position + new Vector2(0f, GameHelper.GetStage().DisplayOffset);
			Microsoft.DirectX.Direct3D.ColorValue lineColor = IsFromGhost ? TextParam.Get<Microsoft.DirectX.Direct3D.ColorValue>("自機弾.ゴースト線の色") : TextParam.Get<Microsoft.DirectX.Direct3D.ColorValue>("自機弾.線の色");
			Microsoft.DirectX.Direct3D.ColorValue fillColor = IsFromGhost ? TextParam.Get<Microsoft.DirectX.Direct3D.ColorValue>("自機弾.ゴースト塗り色") : TextParam.Get<Microsoft.DirectX.Direct3D.ColorValue>("自機弾.塗り色");


			sr.Draw(pos, TextParam.Get<float>("自機弾.ショット.大きさ"),(1.5f - Direction) * 3.14f, lineColor, fillColor);
		}
	}
}
