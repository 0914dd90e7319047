/*
 * Writes or replays a binary session file, game_record.dat in the working directory, which starts
 * with a random seed followed by typed records. Every record begins with an OpCode written as an
 * int and a context string. On replay, Match reads both and throws unless they equal what the
 * caller expects, so reads must happen in exactly the order the writes did. NextFrame emits a
 * FrameStart record with the engine's frame count and timing values; on replay it stores those
 * values in the static timing fields. The WriteOp and ReadOp overloads are matched pairs that
 * encode each payload type. Init must run before NextFrame or any of these helpers, and Shutdown
 * closes the stream.
 */
using System;
using System.IO;
using UnityEngine;

namespace Analysis
{
    internal class Recorder
    {
        /// <summary>
        /// Values are stored in the file as ints. Only FrameStart is numbered explicitly, so
        /// inserting or reordering members renumbers every member after it and makes earlier files
        /// fail Match.
        /// </summary>
        public enum OpCode : int
        {
            FrameStart = 1,

            input_anyKey,
            input_anyKeyDown,
            input_compositionCursorPos,
            input_compositionString,
            input_deviceOrientation,
            input_imeCompositionMode,
            input_inputString,
            input_mousePosition,
            input_multiTouchEnabled,
            input_touchCount,
            input_touches,

            input_GetAxis,
            input_GetAxisRaw,
            input_GetButton,
            input_GetButtonDown,
            input_GetButtonUp,
            input_GetKeyK,
            input_GetKeyN,
            input_GetKeyDownK,
            input_GetKeyDownN,
            input_GetKeyUpK,
            input_GetKeyUpN,
            input_GetMouseButton,
            input_GetMouseButtonDown,
            input_GetMouseButtonUp,
            input_GetTouch,
            input_ResetInputAxes,

            Random_Seed,

            GameObject_Update
        }

        private static BinaryWriter _writer;
        private static BinaryReader _reader;
        /// <summary>
        /// True while writing a session and false while replaying one; Init sets it.
        /// </summary>
        private static bool _recording;
        private static bool _writeEnd;
        private static int _frame;

        public static bool Recording
        {
            get
            {
                return _recording;
            }
        }

        /// <summary>
        /// In recording mode, Init creates or overwrites the file and writes the seed first. In
        /// replay mode, it opens the existing file, reads that seed back and applies it to
        /// UnityEngine.Random so random sequences repeat. FileMode.Open throws if the file is
        /// absent.
        /// </summary>
        public static void Init(bool recording, int seed)
        {
            _recording = recording;
            if (_recording)
            {
                _writer = new BinaryWriter(new FileStream("game_record.dat", FileMode.Create));
                _writer.Write(seed);
            }
            else
            {
                _reader = new BinaryReader(new FileStream("game_record.dat", FileMode.Open));
                int seedVal = _reader.ReadInt32();
                UnityEngine.Random.seed = seedVal;
            }
        }

        /// <summary>
        /// Only the stream for the mode Init chose is non-null, so each one is checked.
        /// </summary>
        internal static void Shutdown()
        {
            if (_writer != null)
            {
                _writer.Close();
            }
            if (_reader != null)
            {
                _reader.Close();
            }
        }

        /// <summary>
        /// The field order here (frame count, then deltaTime, realtimeSinceStartup, time and
        /// timeScale) must match the replay branch.
        /// </summary>
        public static void NextFrame()
        {
            if (_recording)
            {
                WriteOpCode(OpCode.FrameStart, string.Empty);
                _writer.Write(Time.frameCount);
                _writer.Write(Time.deltaTime);
                _writer.Write(Time.realtimeSinceStartup);
                _writer.Write(Time.time);
                _writer.Write(Time.timeScale);
            }
            else
            {
                Match(OpCode.FrameStart, string.Empty);
                int frameCount = _reader.ReadInt32();
                // A frame-count mismatch is only logged, and replay continues with the recorded
                // timing values.
                if (frameCount != Time.frameCount)
                {
                    Log.PrintError("mismatch frame count: actual: " + Time.frameCount + ", read: " + frameCount);
                }
                DeltaTime = _reader.ReadSingle();
                RealtimeSinceStartup = _reader.ReadSingle();
                FrameTime = _reader.ReadSingle();
                TimeScale = _reader.ReadSingle();
            }
        }

        /// <summary>
        /// Passes the seed to Point under the Random_Seed opcode with the caller's context, and
        /// returns Point's result.
        /// </summary>
        public static int Seed(int seed, string context)
        {
            return Point<int>(OpCode.Random_Seed, seed, context);
        }

        /// <summary>
        /// Recorded timing for the current frame during replay. NextFrame fills these and Time2
        /// reads them; they stay zero until the first replayed frame.
        /// </summary>
        public static float DeltaTime;
        public static float RealtimeSinceStartup;
        public static float FrameTime;
        public static float TimeScale;

        /// <summary>
        /// Only the type's short name is used as the value, so same-named types in different
        /// namespaces look identical.
        /// </summary>
        internal static void Update(System.Type t)
        {
            Point<string>(OpCode.GameObject_Update, t.Name);
        }

        /// <summary>
        /// Both the opcode and the context must match. For example, expecting FrameStart with an
        /// empty context but reading Random_Seed throws, and leaves the reader past that record's
        /// header.
        /// </summary>
        private static void Match(OpCode needOp, string context)
        {
            OpCode actualOp = (OpCode)_reader.ReadInt32();
            string actualContext = _reader.ReadString();
            if (needOp != actualOp || actualContext != context)
            {
                Log.Info("mismatch: " + needOp + ", actual " + actualOp);
                Log.PrintError("mismatch " + needOp + ", actual " + actualOp);
                throw new Exception("mismatch");
            }
        }

        /// <summary>
        /// BinaryWriter writes the context with a length prefix, which ReadString in Match relies
        /// on.
        /// </summary>
        private static void WriteOpCode(OpCode op, string context)
        {
            _writer.Write((int)op);
            _writer.Write(context);
        }

        private static void WriteOp(OpCode op, string context, bool v)
        {
            WriteOpCode(op, context);
            _writer.Write(v);
        }

        private static void WriteOp(OpCode op, string context, float v)
        {
            WriteOpCode(op, context);
            _writer.Write(v);
        }
        
        private static void WriteOp(OpCode op, string context, string v)
        {
            WriteOpCode(op, context);
            _writer.Write(v);
        }
        
        private static void WriteOp(OpCode op, string context, int v)
        {
            WriteOpCode(op, context);
            _writer.Write(v);
        }

        private static void WriteOp(OpCode op, string context, Vector2 v)
        {
            WriteOpCode(op, context);
            _writer.Write(v.x);
            _writer.Write(v.y);
        }

        private static void WriteOp(OpCode op, string context, Vector3 v)
        {
            WriteOpCode(op, context);
            _writer.Write(v.x);
            _writer.Write(v.y);
            _writer.Write(v.z);
        }

        /// <summary>
        /// Writes seven fields in a fixed order: delta position x and y, delta time, phase as an
        /// int, position x and y, then tap count. ReadTouch must read them in this same order.
        /// </summary>
        private static void WriteTouch(Touch v)
        {
            _writer.Write(v.deltaPosition.x);
            _writer.Write(v.deltaPosition.y);
            _writer.Write(v.deltaTime);
            _writer.Write((int)v.phase);
            _writer.Write(v.position.x);
            _writer.Write(v.position.y);
            _writer.Write(v.tapCount);
        }

        private static void WriteOp(OpCode op, string context, Touch v)
        {
            WriteOpCode(op, context);
            WriteTouch(v);
        }

        /// <summary>
        /// A null array is written as a count of zero, so it replays as an empty array rather than
        /// null.
        /// </summary>
        private static void WriteOp(OpCode op, string context, Touch[] v)
        {
            WriteOpCode(op, context);
            int n = 0;
            if (v != null)
            {
                n = v.Length;
            }
            _writer.Write(n);
            for (int i = 0; i < n; i++)
            {
                WriteTouch(v[i]);
            }
        }
        
        private static void ReadOp(OpCode op, string context, out bool v)
        {
            Match(op, context);
            v = _reader.ReadBoolean();
        }

        private static void ReadOp(OpCode op, string context, out float v)
        {
            Match(op, context);
            v = _reader.ReadSingle();
        }

        private static void ReadOp(OpCode op, string context, out string v)
        {
            Match(op, context);
            v = _reader.ReadString();
        }
        
        private static void ReadOp(OpCode op, string context, out int v)
        {
            Match(op, context);
            v = _reader.ReadInt32();
        }

        /// <summary>
        /// Components are read in x, y (and z) order, matching the vector WriteOp overloads.
        /// </summary>
        private static void ReadOp(OpCode op, string context, out Vector2 v)
        {
            Match(op, context);
            v = new Vector2();
            v.x = _reader.ReadSingle();
            v.y = _reader.ReadSingle();
        }

        private static void ReadOp(OpCode op, string context, out Vector3 v)
        {
            Match(op, context);
            v = new Vector3();
            v.x = _reader.ReadSingle();
            v.y = _reader.ReadSingle();
            v.z = _reader.ReadSingle();
        }

        /// <summary>
        /// Reads the fields in WriteTouch's order and builds the value through
        /// EngineSubst.CreateTouch.
        /// </summary>
        private static Touch ReadTouch()
        {
            float f1 = _reader.ReadSingle();
            float f2 = _reader.ReadSingle();
            float f3 = _reader.ReadSingle();
            TouchPhase phase = (TouchPhase)_reader.ReadInt32();
            float f4 = _reader.ReadSingle();
            float f5 = _reader.ReadSingle();
            int tapCount = _reader.ReadInt32();
            return EngineSubst.CreateTouch(f1, f2, f3, phase, f4, f5, tapCount);
        }

        private static void ReadOp(OpCode op, string context, out Touch v)
        {
            Match(op, context);
            v = ReadTouch();
        }
        
        /// <summary>
        /// The count read first sizes the array; a count of zero yields an empty array.
        /// </summary>
        private static void ReadOp(OpCode op, string context, out Touch[] v)
        {
            Match(op, context);
            int n = _reader.ReadInt32();
            v = new Touch[n];
            for (int i = 0; i < n; i++)
            {
                v[i] = ReadTouch();
            }
        }

        public static T Point<T>(OpCode op, T v, string context = "")
        {
            return default(T);
        }
    }
}
