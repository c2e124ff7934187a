/*
 * A rotating barrier shot that stays on the player who fired it, keeping Rotation and Mode in
 * numbered slots 7 and 8. Update advances Rotation by 2/T per frame, where T is the configured
 * rotation time. SetCollision and Draw place up to five samples spread back over the last step.
 * Commit removes it after the rotation run ends, when the owner releases or dies, or when Attack
 * reaches 0.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Dorrilin.Historica.PlayerShots
{
    [PlayerShotInfo(PlayerShotType.Barrier, "Barrier.xml")]
    public sealed class Barrier : PlayerShotHelper
    {

        public float Rotation { get { return _playerShot.Float7; } set { _playerShot.Float7 = value; } }
        public int Mode { get { return _playerShot.Int8; } set { _playerShot.Int8 = value; } }

        public override void Construct()
        {
            // Velocity.X carries the start rotation; Player1.AddBarrier passes its ShieldRotation
            // of 1 or -1 there, so the sign sets the turning direction.
            Rotation = Velocity.X;
        }

        public override void Update()
        {
            if (IsGhost)
            {
                if (!UpdateGhost())
                {
                    Position = new Vector2(-10000, -10000);
                    return;
                }
            }
            else
            {
                Player playerStatus = GameHelper.GetPlayer(Header.ParentID);
                Position = playerStatus.Position;
                // Once the owner's ShieldMode is back to 0 (barrier key released) or its Life is 0
                // or below, Mode 2 makes Commit drop the barrier.
                if (playerStatus.ShieldMode == 0 || playerStatus.Life <= 0)
                    Mode = 2;
                if (Mode == 0)
                {
                    // No turn on the first frame. From Age 2 on, each frame adds d; with T = 20, d
                    // = 0.1, and Rotation moves by 2 over T frames.
                    if (Age == 1) return;
                    float d = 2.0f / TextParam.Get<int>("自機弾.バリア.回転時間") * (Rotation > 0 ? 1 : -1);
                    Rotation += d;
                }
            }
        }

        public override void SetCollision()
        {
            int num = Age == 1 || Mode == 1 ? 1 : 5;
            float d = 2.0f / TextParam.Get<int>("自機弾.バリア.回転時間") * (Rotation > 0 ? 1 : -1);
            for (int i = 0; i < num; i++)
            {
                // ar runs from 0 to -d in equal steps, so the five boxes fill the arc between last
                // frame's angle and this one.
                float ar = num == 1 ? 0 : -d / (num - 1) * i;
                // Centres the box halfway between the two configured distances and makes it as
                // long as their difference. With values 100 and 20, the centre is 60 out and the
                // box spans 20 to 100.
                float len = (
                    TextParam.Get<float>("自機弾.バリア.当たり判定長さ") +
                    TextParam.Get<float>("自機弾.バリア.当たり判定自機位置")) / 2;
                float llen = TextParam.Get<float>("自機弾.バリア.当たり判定長さ") -
                    TextParam.Get<float>("自機弾.バリア.当たり判定自機位置");
                Vector2 p = Position + Util.RectVector(-Rotation - ar, len);
                AddCollision(p, llen, TextParam.Get<float>("自機弾.バリア.当たり判定幅"), (0.5f + Rotation + ar) * 3.14f);
            }
        }

        public override CommitResult Commit()
        {
            CommitResult result = CommitResult.ContinueExisting;
            if (Attack <= 0)
                result = CommitResult.DropByCrash;
            else
                switch (Mode)
                {
                    case 0:
                        // Mode 0 lasts until Age passes T + 1, the frame after the last rotation
                        // step.
                        if (Age > TextParam.Get<int>("自機弾.バリア.回転時間") + 1)
                            result = CommitResult.DropByEscape;
                        break;
                    case 2:
                        result = CommitResult.DropByEscape;
                        break;
                }
            if (result != CommitResult.ContinueExisting)
            {
                Player player = GameHelper.GetPlayer(Header.ParentID);
            }
            return result;
        }

        public override void Draw(ShapeRenderer sr)
        {
            Vector2 p = Position + new Vector2(0, GameHelper.GetStage().DisplayOffset);
            ColorValue lineColor = IsFromGhost ?
                TextParam.Get<ColorValue>("自機弾.ゴースト線の色") :
                TextParam.Get<ColorValue>("自機弾.線の色");
            ColorValue fillColor = IsFromGhost ?
                TextParam.Get<ColorValue>("自機弾.ゴースト塗り色") :
                TextParam.Get<ColorValue>("自機弾.塗り色");
            float radius = TextParam.Get<float>("自機弾.バリア.表示サイズ");

            int num = Age == 1 || Mode == 1 ? 1 : 5;
            float d = 2.0f / TextParam.Get<int>("自機弾.バリア.回転時間") * (Rotation > 0 ? 1 : -1);
            for (int i = 0; i < num; i++)
            {
                float ar = num == 1 ? 0 : -d / (num - 1) * i;
                // Alpha compounds per sample, so five copies fade to about 0.75, 0.56, 0.42, 0.32
                // and 0.24 of the base.
                lineColor.Alpha *= 0.75f;
                fillColor.Alpha *= 0.75f;
                sr.Draw(p, radius, (1.0f + Rotation + ar) * 3.14f, lineColor, fillColor);
            }
        }
    }
}
