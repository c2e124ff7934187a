//----------------------------------------------------------------------
// タイトル画面[Title.cs]
//----------------------------------------------------------------------
using System;
using System.Collections.Generic;

using Dorrilin.orzEngine;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Dorrilin.audio;

namespace Dorrilin.Historica
{
    /// <summary>
    /// ゲームシーン：タイトル
    /// </summary>
    public sealed class Title: Scene
    {
        // 図形情報
        private Shape title = new Shape();

        /// <summary>
        /// ゲームシーンを構築
        /// </summary>
        /// <param name="engine">エンジン</param>
        public Title(Engine engine)
            : base(engine)
        {
            title.Read("Title.xml");
        }

        /// <summary>
        /// 描画ループ
        /// </summary>
        /// <returns>次のシーン</returns>
        public override IEnumerable<Scene> MainLoop()
        {
            // 今回使用するレイヤー
            DrawLayer layer = new DrawLayer(this.Engine);
            // 文字描画
            DrawHelper dh = DrawHelper.Instance;

            // 経過時間
            double elapsedTime = 0;
            // This counts frames processed while the window has focus. In demo mode, reaching 600
            // starts a stage without input.
            int count = 0;

            // The title BGM starts once, when the enumeration first runs, not on every frame.
            AudioController.PlayBGM("_TITLE_");

            // When DoEvents returns false, the while loop ends and the enumeration finishes
            // without yielding another scene, just as it does on Escape.
            while (this.Engine.DoEvents())
            {
                // TryWaitForNextTiming decides whether the next frame is due; the whole frame
                // body is skipped until it is.
                if (TryWaitForNextTiming(elapsedTime, out elapsedTime))
                {
                    // While CanRender is false, the frame body is skipped entirely, including
                    // input handling and count.
                    if (Engine.CanRender)
                    {
                        // ウィンドウがアクティブでなかったら実行しない
                        if (Engine.Form.Focused == false)
                        {
                            // An unfocused window sleeps 100 ms and goes back to DoEvents without
                            // counting, drawing or yielding, so the demo countdown pauses.
                            System.Threading.Thread.Sleep(100);
                            continue;
                        }

                        count++;
                        // 入力状態の更新。
                        this.Engine.UpdateDeviceState();

                        // ステージ変更
                        if (GetKeyHitState(GameActions.Left))
                        {
                            // Each direction is tested on its own, so if two keys hit in the same
                            // frame, both changes apply.
                            Stages.Instance.Prev();
                            AudioController.PlaySE("タイトル画面.面選択");
                        }
                        if (GetKeyHitState(GameActions.Right))
                        {
                            Stages.Instance.Next();
                            AudioController.PlaySE("タイトル画面.面選択");
                        }
                        if (GetKeyHitState(GameActions.Up))
                        {
                            Stages.Instance.LevelDown();
                            AudioController.PlaySE("タイトル画面.難易度選択");
                        }
                        if (GetKeyHitState(GameActions.Down))
                        {
                            Stages.Instance.LevelUp();
                            AudioController.PlaySE("タイトル画面.難易度選択");
                        }
                        // Escape is tested before Next, so if both hit in the same frame, the loop
                        // ends rather than starting a stage.
                        if (GetKeyHitState(GameActions.Escape))
                        {
                            // 終了
                            yield break;
                        }
                        if (GetKeyHitState(GameActions.Next)
                            || (GameHelper.IsDemoMode && count >= 600))
                        {
                            // ゲームスタートへ移行
                            AudioController.PlaySE("タイトル画面.決定");
                            // The stage scene is yielded before drawing, so this frame is not
                            // drawn. The scene loop never comes back to this loop: the title
                            // returns as a new Title, whose count starts again at 0.
                            yield return new Stage(this.Engine);
                        }

                        // 画面クリア＆描画開始
                        this.Engine.Clear(new ColorValue(0.0f, 0.0f, 0.2f, 1.0f));
                        // The screen is cleared to dark blue before BeginScene, and the layer is
                        // emptied before anything is added for this frame.
                        this.Engine.BeginScene();

                        // 図形バッファを初期化
                        layer.Clear();

                        // タイトル描画
                        title.Draw(layer, new Vector2(100.0f, 170.0f), new Vector2(2.438715f, 2.438715f), 0.0f, new ColorValue(1.0f, 1.0f, 1.0f, 1.0f), new ColorValue(1.0f, 1.0f, 1.0f, 1.0f));

                        // One DrawStringInfo is reused for every string, so each DrawString uses
                        // whatever Type, Color, Font and Geometry were set last. Moving a block
                        // can change how the next one looks.
                        DrawStringInfo text = new DrawStringInfo();
                        text.Type = DrawStringInfo.SizeType.BoundBox;
                        text.Geometry = new System.Drawing.RectangleF(100, 100, 1000, 55);
                        text.Color = new ColorValue(0.5f, 0.5f, 0.5f, 1.0f);
                        // The "angular" font stays in use for both heading lines until "gputeks"
                        // replaces it for the version label.
                        text.Font = Font.GetFont("angular");
                        text.String = "MULTIPLE TIMELINE";
                        dh.DrawString(text, layer);
                        text.Geometry = new System.Drawing.RectangleF(100, 350, 1000, 55);
                        text.String = "VERTICAL SHOOTING";
                        dh.DrawString(text, layer);
                        text.Geometry = new System.Drawing.RectangleF(950, 420, 150, 30);
                        text.Color = new ColorValue(1.0f, 0.5f, 0.5f, 1.0f);
                        text.Font = Font.GetFont("gputeks");
                        text.String = "VOL.4";
                        dh.DrawString(text, layer);

                        // ステージ名
                        text.Color = new ColorValue(1.0f, 0.8f, 0.6f, 1.0f);
                        text.Geometry = new System.Drawing.RectangleF(100, 550, 600, 40);
                        text.String = "STAGE/MUSIC SELECT";
                        dh.DrawString(text, layer);
                        text.Color = new ColorValue(1.0f, 0.8f, 0.3f, 1.0f);
                        text.Geometry = new System.Drawing.RectangleF(950, 550, 150, 40);
                        // StageCursor is zero-based, so it is shown plus 1. For example, cursor 0
                        // with 7 stages shows "1 / 7".
                        text.String = string.Format("{0} / {1}", Stages.Instance.StageCursor + 1, Stages.Instance.Index.Count);
                        dh.DrawString(text, layer);
                        text.Color = new ColorValue(1.0f, 1.0f, 1.0f, 1.0f);
                        text.Geometry = new System.Drawing.RectangleF(150, 630, 80, 80);
                        text.String = Stages.Instance.Current.name;
                        // The stage name is measured in the current "gputeks" font. If the
                        // measured width exceeds 900, the name is fitted into a 900 by 85 box
                        // instead of being drawn in Scale mode at 80.
                        System.Drawing.RectangleF rect = text.Font.GetBoundBox(text.String);
                        text.Type = DrawStringInfo.SizeType.Scale;
                        if (rect.Width > 900)
                        {
                            text.Geometry = new System.Drawing.RectangleF(150, 630, 900, 85);
                            text.Type = DrawStringInfo.SizeType.BoundBox;
                        }
                        dh.DrawString(text, layer);
                        // Stages at cursor 6 or higher, from the seventh one on, get the "NEW!"
                        // label.
                        if (Stages.Instance.StageCursor >= 6)
                        {
                            text.String = "NEW!";
                            text.Geometry = new System.Drawing.RectangleF(750, 550, 50, 50);
                            text.Color = new ColorValue(1.0f, 1.0f, 0.0f, 1.0f);
                            text.Type = DrawStringInfo.SizeType.Scale;
                            dh.DrawString(text, layer);
                        }

                        // レベル名
                        text.Type = DrawStringInfo.SizeType.BoundBox;
                        text.Color = new ColorValue(1.0f, 0.8f, 0.6f, 1.0f);
                        text.Geometry = new System.Drawing.RectangleF(100, 800, 400, 40);
                        text.String = "LEVEL SELECT";
                        dh.DrawString(text, layer);
                        // These three arrays are indexed by level 0 to 2, the same indices
                        // LevelCursor and HighScore use.
                        string[] levName = new string[] { "BASIC", "SENIOR", "ADVANCED" };
                        bool[] canSelect = new bool[] { Stages.Instance.Current.basic, Stages.Instance.Current.senior, Stages.Instance.Current.advanced };
                        ColorValue[] levCol = new ColorValue[] {
                            new ColorValue(0.3f, 1.0f, 0.3f, 1.0f),
                            new ColorValue(1.0f, 1.0f, 0.3f, 1.0f),
                            new ColorValue(1.0f, 0.3f, 0.3f, 1.0f) };
                        float levStep = 160.0f;
                        for (int i = 0; i < 3; i++)
                        {
                            // A level the current stage does not offer is skipped but keeps its
                            // slot, so positions do not shift.
                            if (!canSelect[i]) { continue; }

                            // For example, level 2 always starts at 880 + 2 * 160 = 1200.
                            float top = 880.0f + i * levStep;

                            text.Geometry = new System.Drawing.RectangleF(150, top, 300, 30);
                            // Only the level under the cursor gets its own color; the other levels
                            // are grey.
                            text.Color = (i == Stages.Instance.LevelCursor) ? levCol[i] : new ColorValue(0.5f, 0.5f, 0.5f, 1.0f);
                            text.String = levName[i];
                            text.Font = Font.GetFont("gputeks");
                            dh.DrawString(text, layer);

                            text.Geometry = new System.Drawing.RectangleF(500, top, 250, 30);
                            // The clear state is looked up by stage name and level index. A state
                            // not listed here keeps the previous string and color.
                            switch (HighScore.Instance.GetState(Stages.Instance.Current.name, i))
                            {
                                case ClearState.NotPlayed:
                                    text.String = "NOT PLAYED";
                                    text.Color = new ColorValue(0.5f, 0.5f, 0.5f, 1.0f);
                                    break;
                                case ClearState.Failed:
                                    text.String = "FAILED";
                                    text.Color = new ColorValue(1.0f, 0.3f, 0.3f, 1.0f);
                                    break;
                                case ClearState.Cleared:
                                    text.String = "CLEARED";
                                    text.Color = new ColorValue(0.3f, 1.0f, 1.0f, 1.0f);
                                    break;
                                case ClearState.NoMissCleared:
                                    text.String = "NO DAMAGE";
                                    text.Color = new ColorValue(1.0f, 1.0f, 1.0f, 1.0f);
                                    break;
                            }
                            // On rows that are not selected, grey replaces the state color; on the
                            // selected row, the state color stays.
                            text.Color = (i == Stages.Instance.LevelCursor) ? text.Color : new ColorValue(0.5f, 0.5f, 0.5f, 1.0f);
                            dh.DrawString(text, layer);
                            text.Color = (i == Stages.Instance.LevelCursor) ? new ColorValue(1.0f, 1.0f, 1.0f, 1.0f) : new ColorValue(0.5f, 0.5f, 0.5f, 1.0f);

                            text.Type = DrawStringInfo.SizeType.Scale;
                            text.Geometry = new System.Drawing.RectangleF(350, top + 50, 80, 80);
                            int hi = HighScore.Instance.Get(Stages.Instance.Current.name, i);
                            // The format right-aligns the score in 7 characters with at least one
                            // digit. For example, 1234 becomes "   1234 pts.".
                            text.String = string.Format("{0,7:######0} pts.", hi);
                            text.Font = Font.GetFont("angular");
                            dh.DrawString(text, layer);
                            text.Geometry = new System.Drawing.RectangleF(870, top + 85, 35, 35);
                            float ratio = HighScore.Instance.GetRatio(Stages.Instance.Current.name, i);
                            // P2 formats the ratio as a percentage with two decimals using the
                            // current culture. For example, 0.5 becomes about "50.00 %".
                            text.String = string.Format("( {0:P2} )", ratio);
                            dh.DrawString(text, layer);

                            // Type is reset so that the next level's name is drawn in BoundBox
                            // mode again.
                            text.Type = DrawStringInfo.SizeType.BoundBox;

                        }
                        // The cursor box spans one 160-high band. For example, cursor 1 gives y
                        // from 1020 to 1180, around that level's rows starting at 1040. It is
                        // drawn even when that level is not offered.
                        dh.DrawRectangle(layer, new Vector2(100.0f, 860 + levStep * Stages.Instance.LevelCursor), new Vector2(1100, 860 + levStep * (Stages.Instance.LevelCursor + 1)), new ColorValue(0.0f, 1.0f, 1.0f, 1.0f));

                        text.Color = new ColorValue(1.0f, 1.0f, 1.0f, 1.0f);
                        text.Geometry = new System.Drawing.RectangleF(100, 1520, 1000, 20);
                        text.String = "(C)2006-2008 EXAMPLE STUDIO, ALL RIGHTS RESERVED";
                        dh.DrawString(text, layer);

                        // 操作説明
                        text.Type = DrawStringInfo.SizeType.Scale;
                        text.Geometry = new System.Drawing.RectangleF(100, 1380, 45, 30);
                        text.Color = new ColorValue(1.0f, 1.0f, 0.3f, 1.0f);
                        text.String = "UP/DOWN";
                        // The point DrawString returns becomes the start of the description,
                        // shifted 30 further right, so the key name and its meaning sit side by
                        // side.
                        text.Geometry.Location = dh.DrawString(text, layer);
                        text.Geometry.X += 30;
                        text.Color = new ColorValue(1.0f, 1.0f, 1.0f, 1.0f);
                        text.String = "LEVEL SELECT";
                        dh.DrawString(text, layer);
                        text.Geometry = new System.Drawing.RectangleF(100, 1410, 45, 30);
                        text.Color = new ColorValue(1.0f, 1.0f, 0.3f, 1.0f);
                        text.String = "LEFT/RIGHT";
                        text.Geometry.Location = dh.DrawString(text, layer);
                        text.Geometry.X += 30;
                        text.Color = new ColorValue(1.0f, 1.0f, 1.0f, 1.0f);
                        text.String = "STAGE SELECT";
                        dh.DrawString(text, layer);

                        text.Geometry = new System.Drawing.RectangleF(100, 1440, 45, 30);
                        text.Color = new ColorValue(1.0f, 1.0f, 0.3f, 1.0f);
                        // ButtonNext and ButtonEscape are shown plus 1, as they are zero-based
                        // here.
                        text.String = string.Format("BUTTON {0}", Settings.Instance.ButtonNext + 1);
                        text.Geometry.Location = dh.DrawString(text, layer);
                        text.Geometry.X += 30;
                        text.Color = new ColorValue(1.0f, 1.0f, 1.0f, 1.0f);
                        text.String = "STAGE START";
                        dh.DrawString(text, layer);
                        text.Geometry = new System.Drawing.RectangleF(100, 1470, 45, 30);
                        text.Color = new ColorValue(1.0f, 1.0f, 0.3f, 1.0f);
                        text.String = string.Format("BUTTON {0}", Settings.Instance.ButtonEscape + 1);
                        text.Geometry.Location = dh.DrawString(text, layer);
                        text.Geometry.X += 30;
                        text.Color = new ColorValue(1.0f, 1.0f, 1.0f, 1.0f);
                        text.String = "GAME QUIT";
                        dh.DrawString(text, layer);

                        text.Geometry = new System.Drawing.RectangleF(0, 1580, 25, 25);
                        text.Color = new ColorValue(1.0f, 1.0f, 1.0f, 0.5f);
                        text.String = "r0777";
                        dh.DrawString(text, layer);

                        // 描画
                        layer.Draw();
                        // Within a frame the order is: clear, BeginScene, draw the layer,
                        // DrawScreenBlank, EndScene, update audio, then Present.
                        this.Engine.DrawScreenBlank(new ColorValue(0.0f, 0.0f, 0.0f, 1.0f));
                        this.Engine.EndScene();
                        // The audio controller is updated once per drawn frame.
                        AudioController.MainLoop();

                        // 描画終了
                        this.Engine.Present();
                        // The scene yields itself once per drawn frame. The next MoveNext resumes
                        // here and goes back to DoEvents.
                        yield return this;
                    }
                }
            }
        }
    }
}
