/*
 * Effect helper for a short burst at a fixed point. Update leaves it unmoved and Commit ends it
 * when Age is exactly 10. Draw passes Age * 7 as the polygon's second argument while alpha drops
 * from 0.8.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Dorrilin.orzEngine;
namespace Dorrilin.Historica.Effects
{
    #region Effects



    [EffectInfo(EffectType.Impact, "Particle.xml")]
    public unsafe sealed class Impact : EffectHelper
    {
        public override void Update()
        {

        }

        public override CommitResult Commit()
        {
            if (Age == 10)
                return CommitResult.DropByEscape;
            else
                return CommitResult.ContinueExisting;
        }

        public override void Draw(ShapeRenderer sr)
        {
            // Age 5 gives 0.8 * 5 / 10 = 0.4. Ghost effects take the ghost colour parameter
            // instead of the normal one.
            float alpha = 0.8F * (10 - Age) / 10;
            Microsoft.DirectX.Vector2 pos = Position + new Microsoft.DirectX.Vector2(0, GameHelper.GetStage().LoopCount * TextParam.Get<float>("自機.周回ごとのY移動距離"));
            Microsoft.DirectX.Direct3D.ColorValue col = IsGhost ? TextParam.Get<Microsoft.DirectX.Direct3D.ColorValue>("敵弾.ゴースト線の色") : TextParam.Get<Microsoft.DirectX.Direct3D.ColorValue>("敵弾.線の色");
            col.Alpha *= alpha;
            DrawHelper dh = DrawHelper.Instance;
            dh.DrawRegularPolygon(new DrawRegularPolygonInfo(pos, Age * 7, 20, 0, col), sr._layer);
        }


    }
    #endregion
}
