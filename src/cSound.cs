/*
 * Wraps an XACT audio engine with one sound bank and two wave banks, and plays named cues for game
 * events. Each event method calls play, which places a shared emitter from a pan byte, fetches a
 * fresh cue into one of five slots and starts it. Later sounds in the same slot replace that
 * slot's reference. panUpdate reapplies 3D positions to the four non-BGM slots and ticks the
 * roll-sound limiter, and Update pumps the engine. Some sounds are one-shot latches that separate
 * calls arm or clear.
 */
using System;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace Xbox360Game
{
    /// <summary>
    /// サウンド用のインターフェース
    /// </summary>
    public interface ISoundService
    {
        void title_select(byte pan);
        void title_start(byte pan);
        void readygo(byte pan);
        void bgmChange();
        void bgmStop();

        void dropMove(byte pan);
        void dropRoll(byte pan);
        void clear_already_drop();
        void drop(byte pan);

        void starAppear(byte pan);
        void starDrop();
        void getStar(byte pan);

        void water_start(byte pan);
        void water_end(byte pan);

        void set_delete_block();
        void delete_block(byte pan);
        void gizmo_blow(byte pan);
        void erase_block(byte pan);
        void comboBonus(byte pan, byte combo);
        void AllClearBonus(byte pan);

        void pause(byte pan, bool pause_flag);
        void BGMVolumeDown(bool pause);

        void gameEnd();
        void setPan(byte pan);
        void panUpdate();

        void win(byte pan);
        void lose(byte pan);

        byte BgmKind
        {
            get;
        }
    }

    public class cSound : ISoundService
    {
        AudioEngine audioEngine;		// サウンドエンジン
        WaveBank waveBankSE;			// SE波形データ配列
        WaveBank waveBankBGM;			// BGM波形データ配列
        SoundBank soundBank;			// サウンドパラメータ配列


        /// <summary>
        /// Each slot keeps only the cue started into it most recently, and the stop methods act on
        /// that cue alone.
        /// </summary>
        Cue waterCue;			// 水発生音再生用
        Cue starCue;			// スターブロック発生音再生用
        Cue bgmCue;				// BGM再生用
        Cue seCue;				// 再生用

        Cue gizmoCue;           // ガジェット再生用

        AudioEmitter emitter = new AudioEmitter();	// 音量パンニング情報
        AudioListener listener = new AudioListener();

        /// <summary>
        /// Last volume applied to the categories. It starts at 0, so the first BGMVolumeDown call
        /// always applies a volume.
        /// </summary>
        private float volume_audioCategory;

        /// <summary>
        /// Current music selection, where bgmPlay treats 0 as stopped.
        /// </summary>
        private byte bgmKind;

        private bool already_drop = false;		// ブロックを間違って落として、音が出たときはn秒間だけ音を出す
        private bool bDelete_block = false;

        private AudioCategory audioCategory;

        /// <summary>
        /// Cooldown for the roll sound: dropRoll sets it to 1 and panUpdate counts it down, so at
        /// most one roll sound starts between panUpdate calls.
        /// </summary>
        private Int16 chattaling;   //SE連打防止用

        public byte BgmKind
        {
            get { return bgmKind; }
        }

        public cSound()
        {
            audioEngine = new AudioEngine("Content/sound/gizmo3.xgs");
            waveBankSE = new WaveBank(audioEngine, "Content/sound/SE.xwb");
            // BGM bank is loaded whole: MonoGame's DesktopGL cannot stream XACT wave banks.
            waveBankBGM = new WaveBank(audioEngine, "Content/sound/BGM.xwb");
            soundBank = new SoundBank(audioEngine, "Content/sound/SE.xsb");
        }

        /// <summary>
        /// 初期化する
        /// </summary>
        public void init()
        {
            // Puts emitter and listener at the origin and brings both categories to full volume.
            Vector3 position = new Vector3(0.0f, 0.0f, 0.0f);

            // ここでボリューム初期化
            emitter.Position = position;
            listener.Position = position;

            BGMVolumeDown(false);
        }

        public void panUpdate()
        {
            // BGM is left out here, in line with play, which never gives bgmCue a 3D position.
            if (seCue != null)
            {
                seCue.Apply3D(listener, emitter);
            }

            if (gizmoCue != null)
            {
                gizmoCue.Apply3D(listener, emitter);
            }

            if (waterCue != null)
            {
                waterCue.Apply3D(listener, emitter);
            }
            if (starCue != null)
            {
                starCue.Apply3D(listener, emitter);
            }
            if (chattaling > 0)
            {
                chattaling--;
            }
        }
        public void Update()
        {
            audioEngine.Update();
        }

        #region サウンドを鳴らす仕組み
        /// <summary>
        /// サウンドを設定する。
        /// </summary>
        public void setPan(byte pan)
        {
            float z = 0.0f;
            // Pan maps to x = pan / 64 - 1, so 0 gives -1, 64 gives 0, 128 gives 1 and 255 gives
            // about 2.98. Any pan other than 64 also moves the emitter to z = 0.2.
            float x = (float)(pan / 64.0 - 1.0);
            if (pan != 64)
            {
                z = 0.2f;
            }
            emitter.Position = new Vector3(x, 0.0f, z);
        }
        #endregion

        public void title_select(byte pan)
        {
            play(ref seCue, "gz_title_select", pan);
        }

        public void title_start(byte pan)
        {
            play(ref seCue, "gz_title_start", pan);
        }
        
        public void readygo(byte pan)
        {
            // Uses the water slot, so a later water_start or water_stop replaces or stops this
            // cue.
            play(ref waterCue, "gz_readygo", pan);
        }

        /// <summary>
        /// bgmの種類をランダムに決める
        /// </summary>
        private string get_bgmKind_random()
        {
            Random rand = new Random();
            // ran is 1 or 2, so (ran + bgmKind) % 3 always differs from the previous bgmKind, and
            // the result is only ever 0, 1 or 2. For example, bgmKind 2 with ran 2 gives 1.
            byte ran = (byte)(rand.Next()%2 + 1);
            //次のステージ
            bgmKind = (byte)((ran + bgmKind)%3);
            return get_bgmKind(bgmKind);
        }

        private string get_bgmKind(int kind)
        {
            string str = "gz_bgm_main1";
            // Kind 0, kind 2 and any unlisted value all give gz_bgm_main1. gz_bgm_jazz needs kind
            // 3, which only bgmPlay can ask for.
            switch (kind)
            {
                case 1:
                    str = "gz_bgm_chinju";
                    break;
                case 2:
                    str = "gz_bgm_main1";
                    break;
                case 3:
                    str = "gz_bgm_jazz";
                    break;
            }

            return str;
        }

        public void bgmChange()
        {
            play(ref bgmCue, get_bgmKind_random(), 64);
        }

        public void bgmPlay(int kind)
        {
            bgmKind = (byte)kind;
            if (bgmKind == 0)
            {
                bgmStop();
                return;
            }
            play(ref bgmCue, get_bgmKind(kind), 64);
        }

        public void bgmStop()
        {
            if (bgmCue != null)
            {
                bgmCue.Stop(AudioStopOptions.Immediate);
            }
        }

        public void seStop()
        {
            if (seCue != null)
            {
                seCue.Stop(AudioStopOptions.Immediate);
            }
        }

        public void gizmoStop()
        {
            if (gizmoCue != null)
            {
                gizmoCue.Stop(AudioStopOptions.Immediate);
            }
        }
        public void starAppear(byte pan)
        {
            play(ref starCue, "gz_star_appear", pan);
            starCue.SetVariable("Volume", 127.0f);
        }

        public void starDrop()
        {
            if (starCue != null)
            {
                starCue.Stop(AudioStopOptions.Immediate);
            }
        }

        public void water_start(byte pan)
        {
            play(ref waterCue, "gz_water_flow", pan);
        }

        public void water_stop()
        {
            if (waterCue != null)
            {
                waterCue.Stop(AudioStopOptions.Immediate);
            }
        }

        public void gameEnd()
        {
            // Stops the four effect slots and leaves the BGM playing.
            seStop();
            gizmoStop();
            starDrop();
            water_stop();
        }

        /// <summary>
        /// 水が流れたloopを止める
        /// </summary>
        public void water_end(byte pan)
        {
            // The water loop stops first, and the end sound then plays in the SE slot.
            water_stop();
            play(ref seCue, "gz_water_end", pan);
        }

        public void dropMove(byte pan)
        {
            play(ref seCue, "gz_move", pan);
        }

        public void dropRoll(byte pan)
        {
            if (chattaling == 0)
            {
                play(ref seCue, "gz_roll", pan);
                chattaling = 1;
            }
        }

        public void clear_already_drop()
        {
            already_drop = false;
        }

        public void drop(byte pan)
        {
            // Plays once and then stays silent until clear_already_drop resets the latch.
            if (!already_drop)
            {
                play(ref seCue, "gz_drop", pan);
                already_drop = true;
            }
        }

        public void getStar(byte pan)
        {
            play(ref seCue, "gz_getStar", pan);
        }

        public void set_delete_block()
        {
            bDelete_block = true;
        }

        public void delete_block(byte pan)
        {
            // Plays only if set_delete_block armed it, and disarms after playing, so several calls
            // after one arm give a single sound.
            if (bDelete_block)
            {
                play(ref seCue, "gz_block", pan);
                bDelete_block = false;
            }
        }

        public void gizmo_blow(byte pan)
        {
            play(ref gizmoCue, "gz_gizmo_blow", pan);
        }

        public void erase_block(byte pan)
        {
            play(ref seCue, "gz_erase_block", pan);
        }

        public void comboBonus(byte pan, byte combo)
        {
            // Combo values 2 and 3 pick the two bonus cues, and any other value plays nothing.
            switch (combo)
            {
                case (int)COMBO_BONUS.YEAH:
                    play(ref seCue, "gz_comboBonus1", pan);
                    break;
                case (int)COMBO_BONUS.AMAZING:
                    play(ref seCue, "gz_comboBonus2", pan);
                    break;
            }
        }

        public void AllClearBonus(byte pan)
        {
            play(ref seCue, "gz_all_clear", pan);
        }

        public void HighScore(byte pan)
        {
            play(ref seCue, "gz_gizmo_clear", pan);
        }

        public void pause(byte pan, bool flag)
        {
            // Only entering pause (flag true) plays a sound.
            if (flag)
            {
                play(ref seCue, "gz_pause", pan);
            }
        }

        public void stock_block(byte pan)
        {
            play(ref seCue, "gz_stock_block", pan);
        }

        public void stock_gizmo(byte pan)
        {
            play(ref seCue, "gz_stock_gizmo", pan);
        }

        public void win(byte pan)
        {
            play(ref seCue, "gz_win", pan);
        }

        public void lose(byte pan)
        {
            play(ref seCue, "gz_lose", pan);
        }



        /// <summary>
        /// 一時停止中はボリュームを3割にする
        /// </summary>
        public void BGMVolumeDown(bool pause)
        {
            // The Default and Music categories drop to 0.3 during pause and go back to 1.0
            // afterwards.
            float volume = 1.0f;

            if (pause)
            {
                volume = 0.3f;
            }

            // Categories are touched only when the target volume differs from the last one
            // applied.
            if (volume_audioCategory != volume)
            {
                volume_audioCategory = volume;

                audioCategory = audioEngine.GetCategory("Default");
                audioCategory.SetVolume(volume);

                audioCategory = audioEngine.GetCategory("Music");
                audioCategory.SetVolume(volume);
            }
        }

        /// <summary>
        /// SEを再生する
        /// </summary>
        public void play(ref Cue cue, string str, byte pan)
        {
            setPan(pan);
            // Every call builds a new cue from the sound bank and stores it in the slot passed by
            // ref.
            cue = soundBank.GetCue(str);
            // When called with ref bgmCue, the parameter aliases that field, so this test is false
            // and music skips 3D positioning.
            if (cue != bgmCue)
            {
                cue.Apply3D(listener, emitter);
            }
            cue.Play();

            // Blocks the calling thread until the cue leaves the preparing state.
            while (cue.IsPreparing)
            { }
        }
    }
}
