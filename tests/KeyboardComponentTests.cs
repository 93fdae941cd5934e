/*
 * xUnit builds a new instance for each test, so every test adds a fresh KeyboardComponent to the
 * shared Game and counts its events in its own fields. Presses go through fixture.Press, which
 * sets the chosen InputState's fields and updates only this keyboard, so the keyboards of earlier
 * tests are left alone. Open shows the panel and gives it one quarter-second Update, which opens
 * it fully before any key is pressed.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace XNAKeyboard.Tests
{
    [Collection("Game")]
    public class KeyboardComponentTests
    {
        readonly GameFixture fixture;
        KeyboardComponent keyboard;
        InputState input;
        readonly List<string> accepted = new List<string>();
        int canceled;

        public KeyboardComponentTests(GameFixture fixture)
        {
            this.fixture = fixture;
            fixture.Run(() =>
            {
                keyboard = new KeyboardComponent(fixture.Game);
                input = fixture.Game.Components.OfType<InputState>().Last();
                fixture.Game.Components.Add(keyboard);
                keyboard.AcceptedEvent += text => accepted.Add(text);
                keyboard.CanceledEvent += () => canceled++;
            });
        }

        void Open()
        {
            fixture.Run(() =>
            {
                keyboard.Show("Name", "Type a name", PlayerIndex.One);
                keyboard.Update(GameFixture.Frame);
            });
        }

        void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
                fixture.Press(input, keyboard, key);
        }

        [Fact]
        public void ShowOpensThePanelAndTakesInputOnlyOnceFullyOpen()
        {
            fixture.Run(() => keyboard.Show("Name", "Type a name", PlayerIndex.One));
            // With no Update after Show, this Press's first frame opens the panel, and the A held
            // in that frame is not typed.
            Press(Keys.A);
            Assert.Equal("", keyboard.Text);

            Press(Keys.A);
            fixture.Run(() =>
            {
                // A second Show while the panel is open keeps both the text and the panel.
                keyboard.Show("Other", "Another description", PlayerIndex.One);
                keyboard.Draw(GameFixture.Frame);
            });
            Assert.Equal("a", keyboard.Text);
            Assert.True(keyboard.Visible);
        }

        [Fact]
        public void ArrowsMoveOverTheGridAndEnterPressesTheConfiguredButtons()
        {
            Open();
            // Enter on the start key types "q", and Right moves to "w".
            Press(Keys.Enter, Keys.Right, Keys.Enter);
            Assert.Equal("qw", keyboard.Text);

            // Caps Toggle at (0, 0), then "a" below "q".
            Press(Keys.Left, Keys.Left, Keys.Enter, Keys.Right, Keys.Down, Keys.Enter);
            Assert.Equal("qwA", keyboard.Text);

            // Symbol Toggle at (0, 2), then the symbol of "z", then Space on row 4.
            Press(Keys.Left, Keys.Down, Keys.Enter, Keys.Right, Keys.Enter, Keys.Up, Keys.Up, Keys.Up, Keys.Enter);
            Assert.Equal("qwA- ", keyboard.Text);

            // Cursor Left twice, Cursor Right once, then Backspace at (11, 0) and a typed "b" at the caret.
            Press(Keys.Left, Keys.Enter, Keys.Enter, Keys.Left, Keys.Enter, Keys.Up, Keys.Up, Keys.Enter, Keys.B);
            // Trace from "qwA- " with the caret at 5: two Lefts bring it to 3 and Right to 4.
            // Backspace removes "-" to leave "qwA " with the caret at 3, and "b" goes in there.
            Assert.Equal("qwAb ", keyboard.Text);
        }

        [Fact]
        public void PhysicalKeysAndPadButtonsTypeAndEdit()
        {
            Open();
            Press(Keys.H);
            // Both keys are down in the same frame, so Shift makes "I".
            fixture.Press(input, keyboard, Keys.LeftShift, Keys.I);
            fixture.Press(input, keyboard, Keys.RightShift, Keys.D1);
            // The comma is typed and Back removes it again, which leaves "hI!2".
            Press(Keys.NumPad2, Keys.OemComma, Keys.Back);
            Assert.Equal("hI!2", keyboard.Text);

            // Between them, Y and the left stick add a space and make the next letter upper-case,
            // so J comes out as "J".
            fixture.Press(input, keyboard, Buttons.Y);
            fixture.Press(input, keyboard, Buttons.LeftStick);
            Press(Keys.J);
            Assert.Equal("hI!2 J", keyboard.Text);
        }

        [Fact]
        public void DoneStartAndEscapeReportOnceAndThePanelHides()
        {
            Open();
            Press(Keys.O, Keys.K, Keys.Left, Keys.Left, Keys.Down, Keys.Enter, Keys.Enter);
            // The grid's Enter accepts "ok" and hides the panel. The second Enter and Start then
            // reach a hidden keyboard, so accepted holds a single entry.
            fixture.Press(input, keyboard, Buttons.Start);
            Assert.Equal(new[] { "ok" }, accepted);
            Assert.False(keyboard.Visible);

            Open();
            Press(Keys.X);
            fixture.Press(input, keyboard, Buttons.Start);
            // The result is "x" rather than "okx", because a new Show starts with empty text.
            Assert.Equal(new[] { "ok", "x" }, accepted);

            Open();
            Press(Keys.Escape);
            fixture.Run(() => keyboard.Cancel());
            // Escape and then a direct Cancel raise CanceledEvent only once between them.
            Assert.Equal(1, canceled);
            Assert.Equal(2, accepted.Count);
        }
    }
}
