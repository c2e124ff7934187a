//----------------------------------------------------------------------
// 敵玉3[EnemyShot3.cs]
//----------------------------------------------------------------------
using Microsoft.DirectX;

namespace Dorrilin.Historica.EnemyShots
{
    /// <summary>
    /// 敵玉3：敵キャラ
    /// </summary>
    [EnemyShotInfo(EnemyShotType.Shot3, "EnemyShot3.xml")]
    public sealed class EnemyShot3 : EnemyShotHelper
    {
        public override void Construct()
        {
            _size = 12.0F;
        }

        public override void Update()
        {
            // Velocity is added once per Update with no change to it, so the shot moves in a
            // straight line at constant speed.
            Position += Velocity;
        }

        public override void SetCollision()
        {
            // The collision radius of 15 is larger than the _size of 12 set in Construct.
            AddCollision(Position, 15.0F);
        }
    }
}
