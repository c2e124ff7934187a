/*
 * Records and replays per-frame input and stores best scores. A Replay holds a random seed and one
 * input byte per frame; frames are appended while recording, copied into KeyInput on Save, and
 * read back one by one after Load. HighScore is a lazily loaded singleton kept in HighScore.dat as
 * Rijndael-encrypted XML. For each stage name it stores the best score, ratio and clear state at
 * three difficulty levels, and the game writes it back on exit.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.IO;
using Microsoft.DirectX;

namespace Dorrilin
{
    namespace Historica
    {
        [XmlRoot("Replay")]
        public class Replay
        {
            /// <summary>
            /// Every new instance starts with a fresh seed, including the one XmlSerializer creates
            /// inside Load; the deserialized fields then overwrite it.
            /// </summary>
            public Replay()
            {
                Init();
            }

            [XmlElement]
            public int Stage;
            [XmlElement]
            public int Level;
            [XmlElement]
            public uint RandomSeed;
            /// <summary>
            /// Playback input, one byte per frame, filled either from the file by Load or from the
            /// recording by Save.
            /// </summary>
            [XmlElement]
            public byte[] KeyInput;

            [XmlIgnore]
            private int frameIndex = 0;

            /// <summary>
            /// Recording buffer appended by WriteFrame. It is separate from KeyInput, so recording
            /// does not change what ReadFrame returns until Save copies it across.
            /// </summary>
            [XmlIgnore]
            private List<byte> keyInputInternal = new List<byte>();

            /// <summary>
            /// Any failure, such as a missing file or bad XML, yields a blank Replay with a new
            /// seed and no input instead of an exception.
            /// </summary>
            public static Replay Load(string fileName)
            {
                XmlSerializer xmlS = new XmlSerializer(typeof(Replay));

                try
                {
                    using (FileStream fs = new FileStream(fileName, FileMode.Open))
                    {
                        return (Replay)xmlS.Deserialize(fs);
                    }
                }
                catch (Exception e)
                {
                    return new Replay();
                }
            }

            /// <summary>
            /// Copies the recording into KeyInput before serializing, so the file holds every frame
            /// written since the last Init. Returns false on any I/O or serialization error.
            /// </summary>
            public bool Save(string fileName)
            {
                XmlSerializer xmlS = new XmlSerializer(typeof(Replay));
                FileStream fs = null;
                this.KeyInput = keyInputInternal.ToArray();

                try
                {
                    fs = new FileStream(fileName, FileMode.Create);
                    xmlS.Serialize(fs, this);
                    fs.Close();
                }
                catch (Exception e)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Starts a new recording: a new seed from the current time, no playback data, an empty
            /// buffer and the frame counter at 0.
            /// </summary>
            public void Init()
            {
                RandomSeed = Util.GetCurrentTime();
                KeyInput = null;
                keyInputInternal.Clear();
                frameIndex = 0;
            }

            public void WriteFrame(byte input)
            {
                keyInputInternal.Add(input);
            }

            /// <summary>
            /// Returns the next recorded byte and advances the counter. Past the end, or with
            /// nothing loaded, every call returns 0: a 3-frame replay gives 0 from the fourth call
            /// on.
            /// </summary>
            public byte ReadFrame()
            {
                if (KeyInput == null || frameIndex >= KeyInput.Length || keyInputInternal == null)
                {
                    return 0;
                }
                else
                {
                    return KeyInput[frameIndex++];
                }
            }
        }

        [XmlRoot("HighScore")]
        public class HighScore
        {
            private static HighScore _highScore = null;

            /// <summary>
            /// Key and IV are 16 bytes (128 bits) each. The same pair decrypts in Create and
            /// encrypts in Write, so a file reads back only with the values it was written with.
            /// </summary>
            [XmlIgnore]
            private static byte[] Key = {
                (byte)0, (byte)0, (byte)0, (byte)0,
                (byte)0, (byte)0, (byte)0, (byte)0,
                (byte)0, (byte)0, (byte)0, (byte)0,
                (byte)0, (byte)0, (byte)0, (byte)0
        };
            [XmlIgnore]
            private static byte[] IV = {
                (byte)0, (byte)0, (byte)0, (byte)0,
                (byte)0, (byte)0, (byte)0, (byte)0,
                (byte)0, (byte)0, (byte)0, (byte)0,
                (byte)0, (byte)0, (byte)0, (byte)0
        };

            /// <summary>
            /// Loaded from HighScore.dat on first access; Write saves this same instance.
            /// </summary>
            [XmlIgnore]
            public static HighScore Instance
            {
                get
                {
                    if (_highScore == null)
                    {
                        _highScore = Create();
                    }
                    return _highScore;
                }
            }

            /// <summary>
            /// Decrypts HighScore.dat and deserializes it; any failure, such as a missing file or a
            /// wrong key, returns an empty table.
            /// </summary>
            public static HighScore Create()
            {
                XmlSerializer xmlS = new XmlSerializer(typeof(HighScore));
                FileStream fs = null;

                try
                {
                    fs = new FileStream(@"HighScore.dat", FileMode.Open);
                    RijndaelManaged rijndael = new RijndaelManaged();
                    CryptoStream CryptStream = new CryptoStream(fs,
                      rijndael.CreateDecryptor(Key, IV),
                      CryptoStreamMode.Read);

                    HighScore h = (HighScore)xmlS.Deserialize(CryptStream);
                    CryptStream.Close();
                    fs.Close();

                    return h;
                }
                catch (Exception e)
                {
                    if (fs != null) fs.Close();
                }
                return new HighScore();
            }

            /// <summary>
            /// Closing the CryptoStream writes the final padded block, so it is closed before the
            /// file. Returns false on any failure.
            /// </summary>
            public static bool Write()
            {
                XmlSerializer xmlS = new XmlSerializer(typeof(HighScore));
                FileStream fs = null;

                try
                {
                    fs = new FileStream(@"HighScore.dat", FileMode.Create);

                    RijndaelManaged rijndael = new RijndaelManaged();
                    CryptoStream CryptStream = new CryptoStream(fs,
                      rijndael.CreateEncryptor(Key, IV),
                      CryptoStreamMode.Write);
                    xmlS.Serialize(CryptStream, HighScore.Instance);
                    CryptStream.Close();
                    fs.Close();
                }
                catch (Exception e)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// One entry per stage name, serialized as repeated Stage elements.
            /// </summary>
            [XmlElement("Stage")]
            public List<Score> StageScore = new List<Score>();

            /// <summary>
            /// A stage name plus the best record at each of the three difficulty levels.
            /// </summary>
            public class Score
            {
                [XmlAttribute]
                public string name;
                [XmlElement]
                public Level Basic = new Level();
                [XmlElement]
                public Level Senior = new Level();
                [XmlElement]
                public Level Advanced = new Level();

                /// <summary>
                /// Best score, its ratio to the maximum when it was set, and the highest clear
                /// state reached.
                /// </summary>
                public class Level
                {
                    [XmlAttribute]
                    public float version;
                    [XmlAttribute]
                    public int score;
                    [XmlAttribute]
                    public float ratio;
                    [XmlAttribute]
                    public ClearState state;
                }
            }

            /// <summary>
            /// Finds the entry by case-sensitive name and keeps the best values. Score and ratio
            /// are replaced together only when value is higher, while state rises on its own
            /// whenever valueState is greater. With 500 stored, a call with 400 and a better state
            /// keeps 500 but raises the state. Levels other than basic and advanced count as
            /// senior, and an unknown name appends a new entry.
            /// </summary>
            public void Update(string name, int level, int value, int max, ClearState valueState)
            {
                // value 750 with max 1000 gives 0.75; max 0 gives an infinite or NaN ratio rather
                // than an exception.
                float ratio = (float)value / (float)max;
                for (int i = 0; i < StageScore.Count; i++)
                {
                    if (StageScore[i].name == name)
                    {
                        switch (level)
                        {
                            case (int)Stages.Level.basic:
                                if (StageScore[i].Basic.score < value)
                                {
                                    StageScore[i].Basic.score = value;
                                    StageScore[i].Basic.ratio = ratio;
                                }

                                if (StageScore[i].Basic.state < valueState)
                                {
                                    StageScore[i].Basic.state = valueState;
                                }
                                break;
                            case (int)Stages.Level.senior:
                            default:
                                if (StageScore[i].Senior.score < value)
                                {
                                    StageScore[i].Senior.score = value;
                                    StageScore[i].Senior.ratio = ratio;
                                }

                                if (StageScore[i].Senior.state < valueState)
                                {
                                    StageScore[i].Senior.state = valueState;
                                }
                                break;
                            case (int)Stages.Level.advanced:
                                if (StageScore[i].Advanced.score < value)
                                {
                                    StageScore[i].Advanced.score = value;
                                    StageScore[i].Advanced.ratio = ratio;
                                }

                                if (StageScore[i].Advanced.state < valueState)
                                {
                                    StageScore[i].Advanced.state = valueState;
                                }
                                break;
                        }
                        return;
                    }
                }

                Score newScore = new Score();
                newScore.name = name;
                switch (level)
                {
                    case (int)Stages.Level.basic:
                        newScore.Basic.score = value;
                        newScore.Basic.ratio = ratio;
                        newScore.Basic.state = valueState;
                        break;
                    case (int)Stages.Level.senior:
                    default:
                        newScore.Senior.score = value;
                        newScore.Senior.ratio = ratio;
                        newScore.Senior.state = valueState;
                        break;
                    case (int)Stages.Level.advanced:
                        newScore.Advanced.score = value;
                        newScore.Advanced.ratio = ratio;
                        newScore.Advanced.state = valueState;
                        break;
                }
                StageScore.Add(newScore);
            }

            /// <summary>
            /// Best score from the first entry with this name, or 0 when none exists; the level
            /// falls back to senior as in Update.
            /// </summary>
            public int Get(string name, int level)
            {
                for (int i = 0; i < StageScore.Count; i++)
                {
                    if (StageScore[i].name == name)
                    {
                        switch (level)
                        {
                            case (int)Stages.Level.basic:
                                return StageScore[i].Basic.score;
                            case (int)Stages.Level.senior:
                            default:
                                return StageScore[i].Senior.score;
                            case (int)Stages.Level.advanced:
                                return StageScore[i].Advanced.score;
                        }
                    }
                }
                return 0;
            }

            /// <summary>
            /// Same lookup for the stored ratio, or 0 when no entry matches.
            /// </summary>
            public float GetRatio(string name, int level)
            {
                for (int i = 0; i < StageScore.Count; i++)
                {
                    if (StageScore[i].name == name)
                    {
                        switch (level)
                        {
                            case (int)Stages.Level.basic:
                                return StageScore[i].Basic.ratio;
                            case (int)Stages.Level.senior:
                            default:
                                return StageScore[i].Senior.ratio;
                            case (int)Stages.Level.advanced:
                                return StageScore[i].Advanced.ratio;
                        }
                    }
                }
                return 0;
            }

            /// <summary>
            /// Same lookup for the clear state; ClearState.NotPlayed when the stage has no entry.
            /// </summary>
            public ClearState GetState(string name, int level)
            {
                for (int i = 0; i < StageScore.Count; i++)
                {
                    if (StageScore[i].name == name)
                    {
                        switch (level)
                        {
                            case (int)Stages.Level.basic:
                                return StageScore[i].Basic.state;
                            case (int)Stages.Level.senior:
                            default:
                                return StageScore[i].Senior.state;
                            case (int)Stages.Level.advanced:
                                return StageScore[i].Advanced.state;
                        }
                    }
                }
                return ClearState.NotPlayed;
            }
        }
    }
}
