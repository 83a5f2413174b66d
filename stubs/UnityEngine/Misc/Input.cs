// Stand-in for Unity's Input, Touch, TouchPhase and KeyCode (UnityEngine): pointer, key and touch state that
// the host or a test sets before a frame through the static Set* methods. "Down"/"up" flags, the scroll
// delta and the touches belong to the next frame that runs (Time.frameCount + 1 when set) and expire after it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        private static readonly bool[] _mouseHeld = new bool[3];

        public static Vector3 mousePosition { get; private set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool touchSupported { get; set; }

        public static int touchCount => Expire().Touches.Length;
        public static Touch[] touches => (Touch[])Expire().Touches.Clone();

        public static Touch GetTouch(int index) => Expire().Touches[index];

        public static bool GetKeyDown(KeyCode key) => Expire().Down.Contains(key);

        public static bool GetMouseButton(int button) => button >= 0 && button < 3 && _mouseHeld[button];
        public static bool GetMouseButtonDown(int button) => button >= 0 && button < 3 && Expire().MouseDown[button];
        public static bool GetMouseButtonUp(int button) => button >= 0 && button < 3 && Expire().MouseUp[button];

        // Only the scroll wheel axis is fed; other axes read 0.
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? Expire().Scroll : 0f;

        // One-frame state is kept in an object stamped with the frame it belongs to.
        private sealed class FrameState
        {
            public int Frame;
            public readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
            public readonly bool[] MouseDown = new bool[3];
            public readonly bool[] MouseUp = new bool[3];
            public Touch[] Touches = new Touch[0];
            public float Scroll;
        }

        private static FrameState _state = new FrameState();

        // The state to read: emptied once its frame is over.
        private static FrameState Expire()
        {
            if (Time.frameCount > _state.Frame)
            {
                _state = new FrameState { Frame = int.MaxValue };
            }
            return _state;
        }

        // The state to write: the one of the next frame to run.
        private static FrameState Next()
        {
            var frame = Time.frameCount + 1;
            if (_state.Frame != frame)
            {
                _state = new FrameState { Frame = frame };
            }
            return _state;
        }

        // ---- Host/test side ----

        // The key goes down in the next frame.
        public static void SetKeyDown(KeyCode key)
        {
            Next().Down.Add(key);
        }

        public static void SetMousePosition(Vector2 position) => mousePosition = new Vector3(position.x, position.y, 0f);

        // The button goes down in the next frame (at the position, if given) and stays held until SetMouseButtonUp.
        public static void SetMouseButtonDown(int button, Vector2? position = null)
        {
            if (position.HasValue)
            {
                SetMousePosition(position.Value);
            }
            _mouseHeld[button] = true;
            Next().MouseDown[button] = true;
        }

        public static void SetMouseButtonUp(int button, Vector2? position = null)
        {
            if (position.HasValue)
            {
                SetMousePosition(position.Value);
            }
            _mouseHeld[button] = false;
            Next().MouseUp[button] = true;
        }

        // Scroll wheel movement for the next frame.
        public static void SetScroll(float delta) => Next().Scroll = delta;

        // The touches of the next frame (touchCount, GetTouch); set them again for every frame they last.
        public static void SetTouches(params Touch[] touches) => Next().Touches = touches ?? new Touch[0];

        // Forgets everything (runs on Player.Reset).
        public static void Reset()
        {
            _state = new FrameState();
            for (int i = 0; i < 3; i++)
            {
                _mouseHeld[i] = false;
            }
            mousePosition = Vector3.zero;
            multiTouchEnabled = true;
            touchSupported = false;
        }
    }
}
