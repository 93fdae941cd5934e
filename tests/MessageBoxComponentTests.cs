/*
 * Each test gets a fresh MessageBoxComponent. It is shown with a 100-character title and a
 * description of forty joined sentences, then given one quarter-second Update so it is fully open.
 * The events are counted in fields and checked as (accepted, canceled) pairs after each step.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace XNAKeyboard.Tests
{
    [Collection("Game")]
    public class MessageBoxComponentTests
    {
        readonly GameFixture fixture;
        MessageBoxComponent box;
        InputState input;
        int accepted;
        int canceled;

        public MessageBoxComponentTests(GameFixture fixture)
        {
            this.fixture = fixture;
            fixture.Run(() =>
            {
                box = new MessageBoxComponent(fixture.Game);
                input = fixture.Game.Components.OfType<InputState>().Last();
                fixture.Game.Components.Add(box);
                box.AcceptedEvent += () => accepted++;
                box.CanceledEvent += () => canceled++;
            });
        }

        void Show(MessageBoxButtons buttons)
        {
            fixture.Run(() =>
            {
                box.Show(new string('T', 100), string.Join(" ", Enumerable.Repeat("A description that wraps.", 40)), buttons, PlayerIndex.One);
                box.Update(GameFixture.Frame);
            });
        }

        [Fact]
        public void ShowZoomsInAndDrawsEachButtonSet()
        {
            foreach (MessageBoxButtons buttons in new[] { MessageBoxButtons.OK, MessageBoxButtons.AcceptCancel, MessageBoxButtons.None })
            {
                Show(buttons);
                fixture.Run(() =>
                {
                    Assert.True(box.Visible);
                    box.Draw(GameFixture.Frame);
                    // For every button set, None included, Accept followed by two quarter-second
                    // Updates leaves the box hidden.
                    box.Accept();
                    box.Update(GameFixture.Frame);
                    box.Update(GameFixture.Frame);
                    Assert.False(box.Visible);
                });
            }
        }

        [Fact]
        public void KeysAndPadAnswerOnceAndCancelOnlyWithAcceptCancel()
        {
            Show(MessageBoxButtons.OK);
            fixture.Press(input, box, Keys.Escape);
            fixture.Press(input, box, Keys.Enter);
            fixture.Press(input, box, Keys.Enter);
            // With OK, Escape does nothing, the first Enter accepts, and the second Enter finds
            // the box closed.
            Assert.Equal((1, 0), (accepted, canceled));

            Show(MessageBoxButtons.AcceptCancel);
            fixture.Press(input, box, Keys.Escape);
            Show(MessageBoxButtons.AcceptCancel);
            // Space is held in this frame and let go in the next. The count rises from (1, 1) to
            // (2, 1) only after the release frame.
            fixture.Step(input, box, new[] { Keys.Space });
            Assert.Equal((1, 1), (accepted, canceled));
            fixture.Step(input, box, new Keys[0]);
            Assert.Equal((2, 1), (accepted, canceled));

            Show(MessageBoxButtons.None);
            fixture.Press(input, box, Keys.Enter);
            fixture.Press(input, box, Keys.Space);
            fixture.Press(input, box, Keys.Escape);
            fixture.Press(input, box, Buttons.A);
            // With None, every key and button here is ignored.
            Assert.Equal((2, 1), (accepted, canceled));

            fixture.Run(() => box.Cancel());
            Show(MessageBoxButtons.AcceptCancel);
            fixture.Press(input, box, Buttons.B);
            Show(MessageBoxButtons.OK);
            fixture.Press(input, box, Buttons.A);
            // Trace: Cancel() on the open None box makes canceled 2, B on AcceptCancel makes it 3,
            // and A on OK makes accepted 3.
            Assert.Equal((3, 3), (accepted, canceled));
        }
    }
}
