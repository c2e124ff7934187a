/*
 * Effect helper for a fading triangular fragment. Its three corners live in the effect record: the
 * first in the base Position, the others in Float6 to Float9, with a rotation step in FloatA and a
 * colour choice in IntB. Each update turns the triangle about its centroid and moves it by
 * Velocity. Commit ends it at Age 30, and Draw fades it toward zero alpha over that span.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Dorrilin.orzEngine;
namespace Dorrilin.Historica.Effects
{
    #region Effects


    [EffectInfo(EffectType.Debris, "Debris.xml")]
    public unsafe sealed class Debris : EffectHelper
    {
        public Microsoft.DirectX.Vector2 Position2
        {
            get { return new Microsoft.DirectX.Vector2(X2, Y2); }
            set { _effect.Float6 = value.X; _effect.Float7 = value.Y; }
        }
        public float X2
        {
            get { return _effect.Float6; }
            set { _effect.Float6 = value; }
        }
        public float Y2
        {
            get { return _effect.Float7; }
            set { _effect.Float7 = value; }
        }
        public Microsoft.DirectX.Vector2 Position3
        {
            get { return new Microsoft.DirectX.Vector2(X3, Y3); }
            set { _effect.Float8 = value.X; _effect.Float9 = value.Y; }
        }
        public float X3
        {
            get { return _effect.Float8; }
            set { _effect.Float8 = value; }
        }
        public float Y3
        {
            get { return _effect.Float9; }
            set { _effect.Float9 = value; }
        }
        public float Rotation
        {
            get { return _effect.FloatA; }
            set { _effect.FloatA = value; }
        }
        public int ColorType
        {
            get { return _effect.IntB; }
            set { _effect.IntB = value; }
        }
        public Microsoft.DirectX.Vector2 Center
        {
            // Centroid is the mean of the three corners; for example (0,0), (3,0) and (0,3) give
            // (1,1).
            get { return (Position + Position2 + Position3) * (1F / 3); }
        }
        /// <summary>
        /// All three corners turn about the same centroid, taken before any corner moves.
        /// </summary>
        public override void Update()
        {
            Microsoft.DirectX.Vector2 center = Center;
            // Turning every corner by the same angle about the centroid leaves the centroid in
            // place, so after Velocity is added the centroid moves by exactly Velocity each
            // update.
            Position = Util.RotateVector(Position, center, Rotation) + Velocity;
            Position2 = Util.RotateVector(Position2, center, Rotation) + Velocity;
            Position3 = Util.RotateVector(Position3, center, Rotation) + Velocity;
        }

        public override CommitResult Commit()
        {
            // Equality, not >=, so the fragment ends only on the call where Age is exactly 30.
            if (Age == 30)
            {
                return CommitResult.DropByEscape;
            }
            else
                return CommitResult.ContinueExisting;
        }
        public override void Draw(ShapeRenderer sr)
        {
            // Alpha falls linearly from 0.7 at Age 0. Age 15 gives 0.7 * 15 / 30 = 0.35, and Age
            // 29 gives about 0.023.
            float alpha = 0.7F * (30 - Age) / 30;
            // Vertical offset is the stage's loop count times a per-loop distance parameter, added
            // to all three corners alike.
            Microsoft.DirectX.Vector2 offset = new Microsoft.DirectX.Vector2(0, GameHelper.GetStage().LoopCount * TextParam.Get<float>("自機.周回ごとのY移動距離"));
            Microsoft.DirectX.Direct3D.ColorValue col = TextParam.Get<Microsoft.DirectX.Direct3D.ColorValue>("敵.線の色");
            // ColorType 1 or 2 picks another colour parameter; any other value keeps the default
            // set above.
            switch (ColorType)
            {
                default:
                    break;
                case 1: col = TextParam.Get<Microsoft.DirectX.Direct3D.ColorValue>("自機.線の色"); break;
                case 2: col = TextParam.Get<Microsoft.DirectX.Direct3D.ColorValue>("自機.ゴースト線の色"); break;
            }
            col.Alpha *= alpha;
            DrawHelper dh = DrawHelper.Instance;
            dh.DrawTriangle(sr._layer, Position + offset, Position2 + offset, Position3 + offset, col);

        }

    }


    #endregion
}
