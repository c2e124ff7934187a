//----------------------------------------------------------------------
// 敵キャラ05[Zako05.cs]
//----------------------------------------------------------------------
using Microsoft.DirectX;
using Dorrilin.Historica.Effects;
using Dorrilin.audio;

namespace Dorrilin.Historica.Enemies
{
    /// <summary>
    /// 敵キャラ05：敵キャラ
    /// </summary>
    [EnemyInfo(EnemyType.Zako05, "Enemy05.xml")]
    public sealed class Zako05 : EnemyHelper
    {
        /// <summary>
        /// Mode is kept in the enemy record's IntB slot, so its value travels with _enemy. 0 waits
        /// and 1 fires. Construct sets it to 0 and Update only ever moves it from 0 to 1, so the
        /// enemy never goes back to waiting.
        /// </summary>
        public int Mode
        {
            // AI進行：0=停滞、1=攻撃
            get { return _enemy.IntB; }
            set { _enemy.IntB = value; }
        }

        /// <summary>
        /// ModeTime is kept in IntC and counts Update calls within the current mode. It is reset to
        /// 0 when the mode switches to attack.
        /// </summary>
        public int ModeTime
        {
            // AI側のタイマー
            get { return _enemy.IntC; }
            set { _enemy.IntC = value; }
        }

        /// <summary>
        /// 構築時処理
        /// </summary>
        public override void Construct()
        {
            _size = 60.0F;
            Mode = 0;
            ModeTime = 0;
            Life = 8000;
            // The assignment runs right to left: _maxlife takes Life, then _score takes that
            // value, so both become 8000.
            _score = _maxlife = Life;
            _gaugeSize = 175;
        }

        /// <summary>
        /// 消滅時処理
        /// </summary>
        /// <param name="result"></param>
        public override void Destruct(CommitResult result)
        {
            // Only DropByCrash plays the destruction sound; every other result leaves without any
            // action.
            switch (result)
            {
                case CommitResult.DropByCrash:
                    // 破壊サウンド
                    AudioController.PlaySE("敵05.破壊");
                    break;
            }
        }

        public override void Update()
        {
            // 生きてなかったら下戻し～
            if (Life <= 0) { return; }

            switch (Mode)
            {
                case 0:
                    ModeTime++;
                    // ModeTime reaches 81 on the 81st waiting update, so the wait lasts 81 updates
                    // before the attack begins.
                    if (ModeTime > 80)
                    {
                        ModeTime = 0;
                        Mode = 1;
                    }
                    break;
                case 1:
                    // 攻撃進行
                    ModeTime++;
                    // In attack mode the first increment makes ModeTime 1, so a shot fires on the
                    // first attack update and then at 9, 17, 25 and so on, once every 8 updates.
                    if (ModeTime % 8 == 1)
                    {
                        // Each shot is a Shot4 that gets two random floats, one between 0 and 2.0
                        // and one between 0.8 and 2.5, plus 20 and this enemy's UniqueID.
                        GameHelper.AddNewEnemyShot(
                            EnemyShotType.Shot4,
                            Position,
                            GameHelper.rand.NextFloat(0, 2.0F),
                            GameHelper.rand.NextFloat(0.8F, 2.5F),
                            20,
                            UniqueID
                            );
                        AudioController.PlaySE("敵05.ショット");
                    }
                    break;
            }
        }

        public override void SetCollision()
        {
            // The collision box is 120 by 120 around Position, while Construct sets _size to 60.
            AddCollision(Position, 120,120);
        }
    }
}
