/*
 * The standard player type. Update reads left and right movement, fires normal shots on a timer
 * and spawns a barrier on the barrier key. Commit applies damage and invincibility and drops the
 * player off screen. Draw shows either the ghost or the live ship with a guide outline. Ghost
 * copies skip input and mirror their target through UpdateGhost.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Dorrilin.audio;

namespace Dorrilin.Historica.Players
{
    [PlayerInfo(PlayerType.Normal, "Player.xml")]
	public sealed class Player1 : PlayerHelper
    {
        public enum Weapons
        {
            FORWARD, SHIELD,
        }

        public void AddNormalShot(float direction)
        {
            ushort power = (ushort)TextParam.Get<int>("自機弾.ショット.攻撃力");
            float speed = TextParam.Get<float>("自機弾.ショット.速度");

            // The spread count steps every 0.125 of ShotDir: 0 gives 1 shot, 0.125 gives 2 and
            // 0.25 gives 3. Power is split by integer division and speed by the square root of the
            // count; for example, power 10 over 3 shots gives 3 each.
            int numShots = (int)((ShotDir + 0.1245f) / 0.125f) + 1;
            power = (ushort)(power / numShots);
            speed = (float)(speed / Math.Sqrt(numShots));

            if (numShots == 1)
                GameHelper.AddNewPlayerShot(
                    PlayerShotType.NormalShot,
                    Position + Util.RectVector(1.0f, speed / 2),
                    Util.RectVector(1.0f, speed),
                    power, UniqueID);
            else
            {
                for (int i = 0; i < numShots; i++)
                {
                    // Angles run evenly from +ShotDir to -ShotDir around angle 1.0. With 3 shots
                    // and ShotDir 0.25, the offsets are 0.25, 0 and -0.25.
                    float dir = ShotDir * (1.0f - 2.0f * i / (numShots - 1));
                    GameHelper.AddNewPlayerShot(
                        PlayerShotType.NormalShot,
                        Position + Util.RectVector(1.0f + dir, speed / 2),
                        Util.RectVector(1.0f + dir, speed),
                        power, UniqueID);
                }
            }
        }

        public void AddBarrier(float direction)
        {
            ushort power = (ushort)TextParam.Get<int>("自機弾.バリア.攻撃力");
            // The barrier receives direction as Velocity.X and this per-frame step, on the same
            // 2/T scale as Barrier, as Velocity.Y.
            float rotationStep = 2.0f / TextParam.Get<int>("自機弾.バリア.回転時間") * ShieldRotation;
                GameHelper.AddNewPlayerShot(PlayerShotType.Barrier, Position, new Vector2(direction, rotationStep), power, UniqueID);
        }


        public override void Update()
        {
			if (!IsGhost)
			{
				if (Life > 0)
				{
					float speed = TextParam.Get<float>("自機.通常速度");

					// Index 4 is the centre of a 3 by 3 direction table. Left or Right moves it to
					// 3 (angle 1.50) or 5 (angle 0.50), and holding both cancels back to 4,
					// meaning no move.
					int dir = 4;
					if (GameHelper.GetKeyState(GameActions.Left)) dir--;
					if (GameHelper.GetKeyState(GameActions.Right)) dir++;
					float[] dmap = new float[] {
							1.25f, 1.00f, 0.75f, 1.50f, 0.00f, 0.50f, 1.75f, 0.00f, 0.25f
						};
					if (dir != 4)
						Position += Util.RectVector(dmap[dir], speed);

					// Right is checked last, so it wins when both are held; the value persists
					// after release.
					if (GameHelper.GetKeyState(GameActions.Left)) ShieldRotation = -1;
					if (GameHelper.GetKeyState(GameActions.Right)) ShieldRotation = 1;

					if (!InReverse)
					{
						int interval = TextParam.Get<int>("自機弾.ショット.間隔");
						// Because Age counts from 1, shots go out on Age 1, 1 + interval, 1 +
						// 2*interval and so on while Shot is held.
						if (GameHelper.GetKeyState(GameActions.Shot) && Age % interval == 1)
						{
                            AddNormalShot(0.0f);
                            AudioController.PlaySE("自機ショット",100f);
						}
						// ShieldMode 1 blocks a second barrier until the key is released, which
						// resets it to 0 below and ends the current barrier.
						if (GameHelper.GetKeyHitState(GameActions.Barrier) && ShieldMode == 0)
						{
							ShieldMode = 1;
							AddBarrier(ShieldRotation);
                            AudioController.PlaySE("自機近接攻撃", 100f);
						}
					}
                    if (!GameHelper.GetKeyState(GameActions.Barrier)) ShieldMode = 0;
					// The vertical position is fixed per loop: for example, a start of 700 with 50
					// per loop gives 600 on loop 2. X is then clamped to the screen.
					Position = new Vector2(Position.X,
						TextParam.Get<float>("自機.開始Y位置") - GameHelper.GetStage().LoopCount * TextParam.Get<float>("自機.周回ごとのY移動距離"));
					X = Math.Max(0, Math.Min(X, GameHelper.ScreenSize.X));
				}
			}
			else
			{
				if (!UpdateGhost())
				{
					// Parked off screen, so Commit's InScreen check drops the ghost as escaped.
					Position = new Vector2(-10000, -10000);
					return;
				}
				GameHelper.AddNewGhostPlayerShotIfExist(GhostTargetID, GhostOffsetAbsolute, GhostOffset, UniqueID);
			}
        }

        public override void SetCollision()
        {
            AddCollision(Position);
        }

        public override CommitResult Commit()
        {
        	Invincible = Math.Max(Invincible - 1, 0);
        	if (!IsGhost || GhostOffsetAbsolute)
        	{
	        	// Damage taken while invincible is discarded, since Damage is zeroed whether
	        	// applied or not. Ghosts without GhostOffsetAbsolute skip damage entirely.
	        	if (Damage > 0 && Invincible == 0)
	        	{
                    GameHelper.PlayerDamage();
                    AudioController.PlaySE("自機ダメージ", 100f);
	        		Life -= Damage;
	        		float size = TextParam.Get<float>("自機.描画の大きさ");
		        	Historica.Effects.Debris[] debris = PlayerDispatcher.PlayerShapes[Type].CreateDebris(
		        		Position, new Vector2(size, size), -1.57f);
		        	for (int i = 0; i < debris.Length; i++)
		        	{
		        		debris[i].Velocity = (debris[i].Center - Position) * 0.1f;
		        		debris[i].Rotation = GameHelper.randVisual.NextFloat(-0.01f, 0.01f);
		        		debris[i].ColorType = GhostOffsetAbsolute ? 2 : 1;
		        		GameHelper.AddNewEffect(EffectType.Debris, ref debris[i]._effect);
		        	}
	        	}
	        	Damage = 0;
	        }
	        if (LifeChange != 0f)
	        	Life = LifeChange;
            if (!InScreen())
                return CommitResult.DropByEscape;
            else
                return CommitResult.ContinueExisting;
        } 
        
        public override void Draw(ShapeRenderer sr)
        {
            Vector2 p = Position + new Vector2(0, GameHelper.GetStage().DisplayOffset);
            DrawHelper dh = DrawHelper.Instance;
        	if (IsGhost)
        	{
	        	if (Life > 0)
	        	{
		            if (UniqueID == GameHelper.GetStage().LastPlayerID)
		                sr.Draw(p,
		                    TextParam.Get<float>("自機.描画の大きさ"), -1.57f,
		                    TextParam.Get<ColorValue>("自機.特殊ゴースト線の色"),
		                    TextParam.Get<ColorValue>("自機.特殊ゴースト塗り色"));
		            else
		                sr.Draw(p,
		                    TextParam.Get<float>("自機.描画の大きさ"), -1.57f,
		                    TextParam.Get<ColorValue>("自機.ゴースト線の色"),
		                    TextParam.Get<ColorValue>("自機.ゴースト塗り色"));
	            }
        	}
        	else
        	{
	            if (Life > 0)
	            {
	            	// Drawn only on even Invincible values, so the ship blinks while invincibility
	            	// counts down.
	            	if (Invincible % 2 == 0)
		                sr.Draw(p,
		                	TextParam.Get<float>("自機.描画の大きさ"), -1.57f,
		                	TextParam.Get<ColorValue>("自機.線の色"),
		                	TextParam.Get<ColorValue>("自機.塗り色"));
	                // The guide outline shows whenever no barrier is held, sized from twice the
	                // barrier hit length.
	                if (ShieldMode != 1)
	                {
	                	ColorValue c = TextParam.Get<ColorValue>("自機弾.攻撃補助線.色");
	                    dh.DrawRegularPolygon(new DrawRegularPolygonInfo(
	                    	p, TextParam.Get<float>("自機弾.バリア.当たり判定長さ") * 2, 30, 0, c),
	                    	sr._layer);
	                }
	            }
        	}
        }

        public override void Construct()
        {
        	Age = 0;
            Position = new Vector2(600, TextParam.Get<float>("自機.開始Y位置"));
            Life = 1.0f;
            ShotDir = 0;
            ShieldMode = 0;
            // ShieldRotation starts at 1, so a barrier raised before any horizontal input turns in
            // the positive direction.
            ShieldRotation = 1;
        }
        
        public override void Destruct()
        {
           
        }
    }
}
