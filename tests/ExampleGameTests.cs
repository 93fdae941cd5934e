/*
 * Runs the example game end to end: it forces an Enter press so the game's Update opens the
 * keyboard, types and accepts "hi", then answers the message box that this opens. Console output
 * is captured in a StringWriter and put back in finally, so later tests keep the real writer even
 * when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace XNAKeyboard.Tests
{
    [Collection("Game")]
    public class ExampleGameTests
    {
        readonly GameFixture fixture;

        public ExampleGameTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void EnterOpensTheKeyboardAndItsTextIsPrintedAndShownInAMessageBox()
        {
            // The example's components come first in Components. Its own InputState is the third,
            // after the ones that the keyboard and the message box add.
            Game game = fixture.Game;
            KeyboardComponent keyboard = game.Components.OfType<KeyboardComponent>().First();
            MessageBoxComponent messageBox = game.Components.OfType<MessageBoxComponent>().First();
            InputState[] inputs = game.Components.OfType<InputState>().ToArray();
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                fixture.Run(() =>
                {
                    Assert.Equal(new Point(800, 600), new Point(game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height));
                    // ExampleGame.Update checks for Enter before base.Update updates the
                    // components, so it sees these forced states: up in the last frame, down now.
                    inputs[2].mOldKeyboardState = new KeyboardState();
                    inputs[2].mCurrentKeyboardState = new KeyboardState(Keys.Enter);
                    game.Tick();
                    // One quarter-second Update opens the panel fully, so the keys below are
                    // taken.
                    keyboard.Update(GameFixture.Frame);
                });
                Assert.True(keyboard.Visible);

                foreach (Keys key in new[] { Keys.H, Keys.I, Keys.Left, Keys.Left, Keys.Down, Keys.Enter })
                    fixture.Press(inputs[0], keyboard, key);
                Assert.True(messageBox.Visible);
                fixture.Press(inputs[1], messageBox, Keys.Enter);
            }
            finally
            {
                Console.SetOut(console);
            }

            // The line end after "hi" checks that the accepted text is exactly "hi", with nothing
            // after it.
            Assert.Contains("Accepted: hi" + Environment.NewLine, output.ToString());
            Assert.Contains("Message box accepted", output.ToString());
        }
    }
}
