/*
 * A large barrier player shot that lasts a single hit frame. Its rotation comes from Velocity.X at
 * construction. It registers a round and a rotated rectangular hit area and draws only at Age 1.
 * Commit drops it at Age 2, when it leaves the screen, or when its attack is used up. A ghost
 * whose UpdateGhost fails is moved far off screen, so the screen check removes it.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Dorrilin.orzEngine;

namespace Dorrilin
{
    namespace Historica
    {
        namespace PlayerShots
        {
            [PlayerShotInfo(PlayerShotType.BarrierL, "BarrierL.xml")]
            public sealed class BarrierL : PlayerShotHelper
            {
                /// <summary>
                /// Stored in the Float7 slot of _playerShot.
                /// </summary>
                public float Rotation
                {
                    get { return _playerShot.Float7; }
                    set { _playerShot.Float7 = value; }
                }

                public override void Construct()
                {
                    Rotation = Velocity.X;
                }

                public override void Update()
                {
                    if (IsGhost)
                    {
                        if (!UpdateGhost())
                        {
                            Position = new Vector2(-10000F, -10000F);
                        }
                    }
                }

                public override void SetCollision()
                {
                    if (Age == 1)
                    {
                        AddCollision(Position, TextParam.Get<float>("自機弾.バリア.当たり判定"));
                        // The rectangle's angle is -Rotation*3.14 radians, so Rotation 0.5 gives
                        // about -1.57.
                        AddCollision(Position, TextParam.Get<float>("自機弾.バリア大.当たり判定横"), TextParam.Get<float>("自機弾.バリア大.当たり判定縦"), -Rotation * 3.14F);
                    }
                }

                public override CommitResult Commit()
                {
                    // Used-up attack is checked first, so it takes precedence over the escape
                    // drop.
                    if (Attack <= 0) return CommitResult.DropByCrash;
                    if (!InScreen() || Age == 2) return CommitResult.DropByEscape;
                    return CommitResult.ContinueExisting;
                }

                public override void Draw(ShapeRenderer sr)
                {
                    Vector2 drawPosition = Position + new Vector2(0, GameHelper.GetStage().DisplayOffset);
                    ColorValue lineColor = IsFromGhost ? TextParam.Get<ColorValue>("自機弾.ゴースト線の色") : TextParam.Get<ColorValue>("自機弾.線の色");
                    ColorValue fillColor = IsFromGhost ? TextParam.Get<ColorValue>("自機弾.ゴースト塗り色") : TextParam.Get<ColorValue>("自機弾.塗り色");
                    float scale = TextParam.Get<float>("自機弾.バリア大.大きさ");
                    
                    if (Age == 1)
                    {
                        // The drawn angle is (1.5 - Rotation)*3.14, so Rotation 0.5 draws at 3.14
                        // radians.
                        sr.Draw(drawPosition, scale, (1.5F - Rotation) * 3.14F, lineColor, fillColor);
                    }
                }
            }
        }
    }
}
