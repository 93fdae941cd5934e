/*
 * Checks InputState inside one fixture.Run, on the Game's thread. The held-key timing comes from a
 * key placed in MonoGame's own keyboard list, and the edges, held states, thumbsticks and triggers
 * come from state fields set by hand. The new InputState is added to the Game's Components and
 * stays there.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace XNAKeyboard.Tests
{
    [Collection("Game")]
    public class InputStateTests
    {
        readonly GameFixture fixture;

        public InputStateTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void KeyAndPadEdgesSticksAndTriggersComeFromTheStateFields()
        {
            fixture.Run(() =>
            {
                InputState input = new InputState(fixture.Game);
                fixture.Game.Components.Add(input);

                // A key already held at the first Update, put where MonoGame's window keeps the
                // keys that are down: its held time starts then and grows each frame.
                List<Keys> keysDown = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                keysDown.Add(Keys.A);
                try
                {
                    input.Update(GameFixture.Frame);
                    input.Update(GameFixture.Frame);
                    // There are two Updates of 0.25 s, and A is held from the first one: 0.25 +
                    // 0.25 = 0.5.
                    Assert.Equal(0.5f, input.TimeKeyDown(Keys.A));
                }
                finally
                {
                    // The static list is shared by the whole run, so A is taken out even when the
                    // assertion fails.
                    keysDown.Remove(Keys.A);
                }

                // A press needs the key up in the old state and down in the current one. B is up
                // in both, so B is not a press.
                input.mOldKeyboardState = new KeyboardState();
                input.mCurrentKeyboardState = new KeyboardState(Keys.A);
                Assert.True(input.IsKeyPress(Keys.A) && input.IsKeyDown(Keys.A));
                Assert.False(input.IsKeyRelease(Keys.A) || input.IsKeyUp(Keys.A) || input.IsKeyPress(Keys.B));

                // Moving current to old stands for a new frame, which turns the same A into a
                // release.
                input.mOldKeyboardState = input.mCurrentKeyboardState;
                input.mCurrentKeyboardState = new KeyboardState();
                Assert.True(input.IsKeyRelease(Keys.A) && input.IsKeyUp(Keys.A));
                Assert.False(input.IsKeyPress(Keys.A));

                // Slot 1 of the pad arrays is player two. X goes from down to up, a release, and A
                // goes from up to down, a press.
                input.mOldGamePadState[1] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.X);
                // The arguments are left stick, right stick, left trigger, right trigger and
                // buttons, and each is read back unchanged below.
                input.mCurrentGamePadState[1] = new GamePadState(new Vector2(0.5f, 0), new Vector2(0, -1), 0.25f, 1, Buttons.A);
                Assert.True(input.IsGamePadButtonPress(Buttons.A, PlayerIndex.Two) && input.IsGamePadButtonDown(Buttons.A, PlayerIndex.Two));
                Assert.True(input.IsGamePadButtonRelease(Buttons.X, PlayerIndex.Two) && input.IsGamePadButtonUp(Buttons.X, PlayerIndex.Two));
                Assert.False(input.IsGamePadButtonPress(Buttons.A, PlayerIndex.One));
                Assert.Equal(new Vector2(0.5f, 0), input.GamePadThumbstick(PadThumbsticks.Left, PlayerIndex.Two));
                Assert.Equal(new Vector2(0, -1), input.GamePadThumbstick(PadThumbsticks.Right, PlayerIndex.Two));
                Assert.Equal(0.25f, input.GamePadTrigger(PadTriggers.Left, PlayerIndex.Two));
                Assert.Equal(1f, input.GamePadTrigger(PadTriggers.Right, PlayerIndex.Two));

                // Assert.Throws needs the exact type, so an enum value with no case must throw a
                // plain Exception, not a subclass.
                Assert.Equal("Invalid parameter.", Assert.Throws<Exception>(() => input.GamePadThumbstick((PadThumbsticks)2, PlayerIndex.Two)).Message);
                Assert.Equal("Invalid parameter.", Assert.Throws<Exception>(() => input.GamePadTrigger((PadTriggers)2, PlayerIndex.Two)).Message);
            });
        }
    }
}
