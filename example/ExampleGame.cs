using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace XNAKeyboard
{
    /// <summary>
    /// Example game: Enter or A opens the on-screen keyboard. What it returns is printed and shown
    /// in a message box, and the message box's answer is printed too.
    /// </summary>
    public class ExampleGame : Game
    {
        GraphicsDeviceManager graphics;
        KeyboardComponent keyboard;
        MessageBoxComponent messageBox;
        InputState inputState;

        public ExampleGame()
        {
            // The components' fixed coordinates are laid out for an 800x600 screen.
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 600;
            Content.RootDirectory = "Content";

            keyboard = new KeyboardComponent(this);
            keyboard.AcceptedEvent += Keyboard_Accepted;
            keyboard.CanceledEvent += Keyboard_Canceled;
            Components.Add(keyboard);

            messageBox = new MessageBoxComponent(this);
            messageBox.AcceptedEvent += () => Console.WriteLine("Message box accepted");
            messageBox.CanceledEvent += () => Console.WriteLine("Message box canceled");
            Components.Add(messageBox);

            inputState = new InputState(this);
            Components.Add(inputState);
        }

        public static void Main()
        {
            using (ExampleGame game = new ExampleGame())
            {
                game.Run();
            }
        }

        private void Keyboard_Accepted(string text)
        {
            Console.WriteLine("Accepted: " + text);
            messageBox.Show("Accepted", text, MessageBoxButtons.OK, PlayerIndex.One);
        }

        private void Keyboard_Canceled()
        {
            Console.WriteLine("Canceled");
            messageBox.Show("Canceled", "The keyboard was closed without a result.", MessageBoxButtons.AcceptCancel, PlayerIndex.One);
        }

        /// <summary>
        /// Shows the keyboard only on a key press: a Show before the first timed frame would be
        /// hidden again by the zero-length first Update.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            if (!keyboard.Visible && !messageBox.Visible &&
                (inputState.IsKeyPress(Keys.Enter) || inputState.IsGamePadButtonPress(Buttons.A, PlayerIndex.One)))
            {
                keyboard.Show("Enter your name", "Type with the keys, or pick keys with the arrows and Enter.", PlayerIndex.One);
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            base.Draw(gameTime);
        }
    }
}
