// Stands in for XInputDotNetPure: four gamepads whose state the host sets and whose rumble it reads.
using System;

namespace XInputDotNetPure
{
    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }

    public enum ButtonState
    {
        Released,
        Pressed
    }

    public struct GamePadButtons
    {
        public ButtonState A, B, X;
    }

    public struct GamePadDPad
    {
        public ButtonState Up, Down, Left, Right;
    }

    public struct GamePadThumbStick
    {
        public float X, Y;
    }

    public struct GamePadThumbSticks
    {
        public GamePadThumbStick Left;
    }

    public struct GamePadTriggers
    {
        public float Right;
    }

    public struct GamePadState
    {
        public GamePadButtons Buttons;
        public GamePadDPad DPad;
        public GamePadThumbSticks ThumbSticks;
        public GamePadTriggers Triggers;
    }

    public static class GamePad
    {
        static readonly GamePadState[] states = new GamePadState[4];
        static readonly (float left, float right)[] vibrations = new (float, float)[4];

        /// <summary>
        /// Returns what SetState last stored, unlike the library, which polls the controller.
        /// </summary>
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return states[(int)playerIndex];
        }

        public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            vibrations[(int)playerIndex] = (leftMotor, rightMotor);
        }

        // The host's part.
        public static void SetState(PlayerIndex playerIndex, GamePadState state)
        {
            states[(int)playerIndex] = state;
        }

        public static (float left, float right) GetVibration(PlayerIndex playerIndex)
        {
            return vibrations[(int)playerIndex];
        }

        public static void Clear()
        {
            Array.Clear(states);
            Array.Clear(vibrations);
        }
    }
}
