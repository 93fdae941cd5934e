/*
 * An on-screen text-entry panel that overlays the game and takes input from the keyboard or a
 * gamepad. Show resets the state and starts an opening animation. Update advances that animation,
 * blinks the caret and accepts input only once the panel is fully open. Input either moves a
 * selection over a grid of buttons, loaded from an XML file during Initialize, or edits Text at
 * the caret index. Accept and Cancel raise events and clear isVisible, after which Update shrinks
 * the panel until it hides. Draw renders the dimmed overlay and, at full size, the keys, the
 * glyphs, the title, the description, the text and the caret.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml;
using Microsoft.Xna.Framework.Input.Touch;

namespace XNAKeyboard
{
    public class KeyboardComponent : DrawableGameComponent
    {
        /// <summary>
        /// Handlers receive the final Text, passed by Accept when the Done button or the gamepad
        /// Start button is used.
        /// </summary>
        public delegate void Accepted(string str);
        /// <summary>
        /// Accept checks for null before raising, so having no subscribers is allowed.
        /// </summary>
        public event Accepted AcceptedEvent;

        public delegate void Canceled();
        /// <summary>
        /// Raised by Cancel with no arguments, before the panel starts closing.
        /// </summary>
        public event Canceled CanceledEvent;

        /// <summary>
        /// Filled once by ReadXmlConfig in file order. GetKeyboardButton scans it front to back, so
        /// when two entries share a KeyIndex, the first one wins.
        /// </summary>
        List<KeyboardButton> keyboardButtons = new List<KeyboardButton>();

        InputState inputState;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Passed to every gamepad query, so only the controller given to Show can drive the panel.
        /// </summary>
        PlayerIndex playerIndex;
        /// <summary>
        /// Set in Show to 0 through 3 for players One through Four.
        /// </summary>
        int playerIndexInt;

        /// <summary>
        /// Grid cell of the highlighted button, with X as the column and Y as the row. It is
        /// compared exactly against each button's keyIndex, so it must hold whole numbers. Show
        /// resets it to (1, 0).
        /// </summary>
        Vector2 selectedButton = new Vector2(1, 0);

        /// <summary>
        /// Chooses the glyph texture, whether letters are uppercased and which half of a button tag
        /// DetermineKey inserts.
        /// </summary>
        KeyboardType keyboardType;

        SpriteFont font16;
        SpriteFont font18;
        SpriteFont font19;

        Texture2D background;
        Texture2D blank;
        Texture2D ui;
        Texture2D selectedKey;
        Texture2D selectedBar;
        Texture2D selectedToggle;
        Texture2D alphabet;
        Texture2D alphabetCaps;
        Texture2D symbols;
        Texture2D buttons;
        Texture2D bars;
        Texture2D carrot;

        /// <summary>
        /// Seconds since the caret last changed state. Update flips carrotAlpha between 0 and 1
        /// each time this reaches 0.65.
        /// </summary>
        float carrotTime = 0;
        float carrotAlpha = 1f;

        /// <summary>
        /// Insertion index into Text, kept between 0 and Text.Length. Every insert advances it by
        /// one and every backspace moves it back by one.
        /// </summary>
        int carrotPosition;

        /// <summary>
        /// Opening progress from 0 to 1. Input handling and the full key layout both require
        /// exactly 1, which the clamp in Update makes reachable.
        /// </summary>
        float backgroundScale = 0;
        /// <summary>
        /// Opacity of the full-screen dimming quad, capped at 0.5 so the game stays partly visible.
        /// </summary>
        float backgroundAlpha = 0;

        string title = "";
        string desc = "";
        /// <summary>
        /// Public and reset to empty by Show, so it only carries text for the current session.
        /// </summary>
        public String Text = "";

        /// <summary>
        /// Logical open state, kept apart from the inherited Visible flag: Visible stays true
        /// through the closing animation, while isVisible goes false as soon as Accept or Cancel
        /// runs.
        /// </summary>
        bool isVisible;

        /// <summary>
        /// Creates its own InputState and registers it as a game component, so the game loop
        /// updates it alongside this component. The panel starts hidden.
        /// </summary>
        public KeyboardComponent(Game game):base(game)
        {
            this.Visible = false;
            inputState = new InputState(game);
            game.Components.Add(inputState);
        }

        public override void Initialize()
        {
            // Runs before base.Initialize, which in XNA goes on to call LoadContent, so the button
            // list exists before any drawing.
            ReadXmlConfig();

            Console.WriteLine(keyboardButtons.Count);

            base.Initialize();
        }

        private void ReadXmlConfig()
        {
            using XmlTextReader reader = new XmlTextReader("KeyboardComponentConfig.xml");
            // With no resolver, the reader does not fetch external resources such as a referenced
            // DTD.
            reader.XmlResolver = null;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Elements with other names, or with no attributes, are skipped, so the file
                    // may contain wrapper elements.
                    if (reader.HasAttributes && reader.Name == "KeyboardButton")
                    {
                        KeyboardButtonType buttonType;

                        string tag = reader.GetAttribute("Tag");

                        string[] tempStringIndex = reader.GetAttribute("KeyIndex").Split(',');
                        Vector2 keyIndex = new Vector2((float)Convert.ToDouble(tempStringIndex[0].Trim()), (float)Convert.ToDouble(tempStringIndex[1].Trim()));

                        string[] tempStringPosition = reader.GetAttribute("KeyPosition").Split(',');
                        Vector2 keyPosition = new Vector2((float)Convert.ToDouble(tempStringPosition[0].Trim()), (float)Convert.ToDouble(tempStringPosition[1].Trim()));

                        switch (reader.GetAttribute("KeyboardButtonType"))
                        {
                            case "Key":
                                buttonType = KeyboardButtonType.Key;
                                break;
                            case "Toggle":
                                buttonType = KeyboardButtonType.Toggle;
                                break;
                            case "Bar":
                                buttonType = KeyboardButtonType.Bar;
                                break;
                            default:
                                // Any other value, including a missing attribute, stops loading
                                // with an exception.
                                throw new Exception("Invalid KeyboardButtonType");
                        }

                        // KeyPosition is the absolute screen position where the selection
                        // highlight is drawn for this button.
                        keyboardButtons.Add(new KeyboardButton(buttonType, keyIndex, keyPosition, tag));
                    }
                }
            }
        }

        /// <summary>
        /// Loads every texture and font from the KeyboardContent folder of the game's content
        /// manager. Each asset name must exist there, or Load throws. The buttons field holds the
        /// asset named toggles.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(this.Game.GraphicsDevice);

            background = Game.Content.Load<Texture2D>("KeyboardContent\\background");
            blank = Game.Content.Load<Texture2D>("KeyboardContent\\blank");
            ui = Game.Content.Load<Texture2D>("KeyboardContent\\ui");
            alphabet = Game.Content.Load<Texture2D>("KeyboardContent\\alphabet");
            alphabetCaps = Game.Content.Load<Texture2D>("KeyboardContent\\alphabet_caps");
            symbols = Game.Content.Load<Texture2D>("KeyboardContent\\symbols");
            selectedKey = Game.Content.Load<Texture2D>("KeyboardContent\\selected_key");
            selectedBar = Game.Content.Load<Texture2D>("KeyboardContent\\selected_bar");
            selectedToggle = Game.Content.Load<Texture2D>("KeyboardContent\\selected_toggle");
            buttons = Game.Content.Load<Texture2D>("KeyboardContent\\toggles");
            bars = Game.Content.Load<Texture2D>("KeyboardContent\\bars");
            carrot = Game.Content.Load<Texture2D>("KeyboardContent\\carrot");

            font16 = Game.Content.Load<SpriteFont>("KeyboardContent\\font16");
            font18 = Game.Content.Load<SpriteFont>("KeyboardContent\\font18");
            font19 = Game.Content.Load<SpriteFont>("KeyboardContent\\font19");

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // Frame time in seconds. It drives both the caret blink and the open and close
            // animations, so they are frame-rate independent.
            float percentOfSecond = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Input is ignored while the panel is opening or closing, and after Accept or Cancel,
            // so no edits land during animation.
            if (isVisible && Visible && Enabled && backgroundScale == 1)
            {
                HandleInput();
            }

            carrotTime += percentOfSecond;

            // At 60 frames per second, a frame is about 0.0167 s, so the caret flips roughly every
            // 39 frames. Resetting to 0 drops any overshoot.
            if (carrotTime >= 0.65f)
            {
                if (carrotAlpha == 0)
                {
                    carrotAlpha = 1f;
                }
                else
                {
                    carrotAlpha = 0;
                }

                carrotTime = 0;
            }

            if (isVisible)
            {
                // Opening takes 0.25 s, since scale rises by dt / 0.25. Alpha rises by dt * 4 and
                // hits its 0.5 cap after 0.125 s. At 0.0167 s per frame, scale gains about 0.067
                // and reaches 1 after 15 frames.
                backgroundScale += percentOfSecond / 0.25f;
                backgroundAlpha += (percentOfSecond / 0.5f) / 0.5f;
            }
            else
            {
                // Closing takes 0.3 s of scale. Alpha falls at the same rate it rose.
                backgroundScale -= percentOfSecond / 0.3f;
                backgroundAlpha -= (percentOfSecond / 0.5f) / 0.5f;
            }

            // The clamps make the values land exactly on 0 and 1, which the equality tests here,
            // in Update and in Draw depend on.
            backgroundScale = MathHelper.Clamp(backgroundScale, 0, 1);
            backgroundAlpha = MathHelper.Clamp(backgroundAlpha, 0, 0.5f);

            // This test runs after the clamp, so the panel hides once the closing animation has
            // scaled it down to 0.
            if (backgroundScale == 0)
            {
                Visible = false;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Each check below is independent, so several actions can fire in one frame. They run in
        /// order: navigation, activate, cancel, backspace, space, then the gamepad-only actions,
        /// and finally typed characters.
        /// </summary>
        private void HandleInput()
        {
            if (inputState.IsKeyPress(Keys.Left) || inputState.IsGamePadButtonPress(Buttons.DPadLeft, playerIndex) || inputState.IsGamePadButtonPress(Buttons.LeftThumbstickLeft, playerIndex))
            {
                SelectLeft();
                Console.WriteLine(selectedButton);
            }
            if (inputState.IsKeyPress(Keys.Right) || inputState.IsGamePadButtonPress(Buttons.DPadRight, playerIndex) || inputState.IsGamePadButtonPress(Buttons.LeftThumbstickRight, playerIndex))
            {
                SelectRight();
                Console.WriteLine(selectedButton);
            }
            if (inputState.IsKeyPress(Keys.Up) || inputState.IsGamePadButtonPress(Buttons.DPadUp, playerIndex) || inputState.IsGamePadButtonPress(Buttons.LeftThumbstickUp, playerIndex))
            {
                SelectUp();
                Console.WriteLine(selectedButton);
            }
            if (inputState.IsKeyPress(Keys.Down) || inputState.IsGamePadButtonPress(Buttons.DPadDown, playerIndex) || inputState.IsGamePadButtonPress(Buttons.LeftThumbstickDown, playerIndex))
            {
                SelectDown();
                Console.WriteLine(selectedButton);
            }
            if (inputState.IsKeyPress(Keys.Enter) || inputState.IsGamePadButtonPress(Buttons.A, playerIndex))
            {
                // Activates whatever button sits at the current grid cell.
                DetermineKey(GetKeyboardButton(selectedButton));
            }

            if (inputState.IsKeyPress(Keys.Escape) || inputState.IsGamePadButtonPress(Buttons.B, playerIndex) || inputState.IsGamePadButtonPress(Buttons.Back, playerIndex))
            {
                // Cancel clears isVisible, but the rest of this method still runs for the current
                // frame.
                Cancel();
            }
            if (inputState.IsKeyPress(Keys.Back) || inputState.IsGamePadButtonPress(Buttons.X, playerIndex))
            {
                // Deletes the character before the caret. At index 0 nothing happens.
                if (carrotPosition > 0)
                {
                    Text = Text.Remove(carrotPosition - 1, 1);
                    carrotPosition--;
                    carrotAlpha = 1f;
                }
            }
            if (inputState.IsKeyPress(Keys.Space) || inputState.IsGamePadButtonPress(Buttons.Y, playerIndex))
            {
                // Inserts at the caret rather than appending, so the caret can edit inside the
                // text.
                Text = Text.Insert(carrotPosition, " ");
                carrotPosition++;
                carrotAlpha = 1f;
            }

            // Start is the only gamepad shortcut for accepting; on the keyboard, accepting goes
            // through the Done button.
            if (inputState.IsGamePadButtonPress(Buttons.Start, playerIndex))
            {
                Accept();
            }

            if (inputState.IsGamePadButtonPress(Buttons.LeftStick, playerIndex))
            {
                // Case toggles only in the two alphabet modes. In Symbols mode the stick click
                // does nothing.
                if (keyboardType == KeyboardType.Alphabet)
                {
                    keyboardType = KeyboardType.AlphabetCaps;
                }
                else if (keyboardType == KeyboardType.AlphabetCaps)
                {
                    keyboardType = KeyboardType.Alphabet;
                }
            }

            if (inputState.IsGamePadButtonPress(Buttons.RightTrigger, playerIndex) || inputState.IsGamePadButtonPress(Buttons.LeftTrigger, playerIndex))
            {
                // Either trigger switches to Symbols. Switching back always lands in lowercase
                // Alphabet, so caps is lost on the round trip.
                if (keyboardType == KeyboardType.Alphabet || keyboardType == KeyboardType.AlphabetCaps)
                {
                    keyboardType = KeyboardType.Symbols;
                }
                else if (keyboardType == KeyboardType.Symbols)
                {
                    keyboardType = KeyboardType.Alphabet;
                }
            }

            if (inputState.IsGamePadButtonPress(Buttons.RightShoulder, playerIndex))
            {
                // Same as carrotPosition < Text.Length, so the caret can step onto the end of the
                // text but not past it.
                if (carrotPosition <= Text.Length - 1)
                {
                    carrotPosition++;
                    carrotAlpha = 1f;
                }
            }
            if (inputState.IsGamePadButtonPress(Buttons.LeftShoulder, playerIndex))
            {
                if (carrotPosition > 0)
                {
                    carrotPosition--;
                    carrotAlpha = 1f;
                }
            }

            // Typed characters are handled after the controls, so a typed letter goes in after any
            // caret move made in the same frame.
            HandleKeyboard();
        }

        /// <summary>
        /// Inserts at most one character per frame, because every match returns, and the order of
        /// the checks decides which key wins when several are pressed together. Letters are passed
        /// in lowercase, and InsertText uppercases them for caps mode or a held shift. For each
        /// digit and symbol key, the shifted check comes first and returns. Without shift, control
        /// falls through to the unshifted check for the same key, so Shift+D1 gives "!" and D1
        /// alone gives "1". The mapping is fixed per key, not taken from the system layout.
        /// </summary>
        private void HandleKeyboard()
        {
            if (inputState.IsKeyPress(Keys.A))
            {
                InsertText("a");
                return;
            }
            if (inputState.IsKeyPress(Keys.B))
            {
                InsertText("b");
                return;
            }
            if (inputState.IsKeyPress(Keys.C))
            {
                InsertText("c");
                return;
            }
            if (inputState.IsKeyPress(Keys.D))
            {
                InsertText("d");
                return;
            }
            if (inputState.IsKeyPress(Keys.E))
            {
                InsertText("e");
                return;
            }
            if (inputState.IsKeyPress(Keys.F))
            {
                InsertText("f");
                return;
            }
            if (inputState.IsKeyPress(Keys.G))
            {
                InsertText("g");
                return;
            }
            if (inputState.IsKeyPress(Keys.H))
            {
                InsertText("h");
                return;
            }
            if (inputState.IsKeyPress(Keys.I))
            {
                InsertText("i");
                return;
            }
            if (inputState.IsKeyPress(Keys.J))
            {
                InsertText("j");
                return;
            }
            if (inputState.IsKeyPress(Keys.K))
            {
                InsertText("k");
                return;
            }
            if (inputState.IsKeyPress(Keys.L))
            {
                InsertText("l");
                return;
            }
            if (inputState.IsKeyPress(Keys.M))
            {
                InsertText("m");
                return;
            }
            if (inputState.IsKeyPress(Keys.N))
            {
                InsertText("n");
                return;
            }
            if (inputState.IsKeyPress(Keys.O))
            {
                InsertText("o");
                return;
            }
            if (inputState.IsKeyPress(Keys.P))
            {
                InsertText("p");
                return;
            }
            if (inputState.IsKeyPress(Keys.Q))
            {
                InsertText("q");
                return;
            }
            if (inputState.IsKeyPress(Keys.R))
            {
                InsertText("r");
                return;
            }
            if (inputState.IsKeyPress(Keys.S))
            {
                InsertText("s");
                return;
            }
            if (inputState.IsKeyPress(Keys.T))
            {
                InsertText("t");
                return;
            }
            if (inputState.IsKeyPress(Keys.U))
            {
                InsertText("u");
                return;
            }
            if (inputState.IsKeyPress(Keys.V))
            {
                InsertText("v");
                return;
            }
            if (inputState.IsKeyPress(Keys.W))
            {
                InsertText("w");
                return;
            }
            if (inputState.IsKeyPress(Keys.X))
            {
                InsertText("x");
                return;
            }
            if (inputState.IsKeyPress(Keys.Y))
            {
                InsertText("y");
                return;
            }
            if (inputState.IsKeyPress(Keys.Z))
            {
                InsertText("z");
                return;
            }
            // The shifted form is tested first; when it does not apply, the plain check below
            // handles the same key.
            if (inputState.IsKeyPress(Keys.D0))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText(")");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.D0))
            {
                InsertText("0");
                return;
            }
            if (inputState.IsKeyPress(Keys.D1))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText("!");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.D1))
            {
                InsertText("1");
                return;
            }
            if (inputState.IsKeyPress(Keys.D2))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText("@");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.D2))
            {
                InsertText("2");
                return;
            }
            if (inputState.IsKeyPress(Keys.D3))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText("#");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.D3))
            {
                InsertText("3");
                return;
            }
            if (inputState.IsKeyPress(Keys.D4))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText("$");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.D4))
            {
                InsertText("4");
                return;
            }
            if (inputState.IsKeyPress(Keys.D5))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText("%");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.D5))
            {
                InsertText("5");
                return;
            }
            if (inputState.IsKeyPress(Keys.D6))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText("^");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.D6))
            {
                InsertText("6");
                return;
            }
            if (inputState.IsKeyPress(Keys.D7))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText("&");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.D7))
            {
                InsertText("7");
                return;
            }
            if (inputState.IsKeyPress(Keys.D8))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText("*");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.D8))
            {
                InsertText("8");
                return;
            }
            if (inputState.IsKeyPress(Keys.D9))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText("(");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.D9))
            {
                InsertText("9");
                return;
            }
            // Number-pad digits have no shifted variants, so shift does not change them;
            // InsertText still uppercases but digits are unaffected.
            if (inputState.IsKeyPress(Keys.NumPad0))
            {
                InsertText("0");
                return;
            }
            if (inputState.IsKeyPress(Keys.NumPad1))
            {
                InsertText("1");
                return;
            }
            if (inputState.IsKeyPress(Keys.NumPad2))
            {
                InsertText("2");
                return;
            }
            if (inputState.IsKeyPress(Keys.NumPad3))
            {
                InsertText("3");
                return;
            }
            if (inputState.IsKeyPress(Keys.NumPad4))
            {
                InsertText("4");
                return;
            }
            if (inputState.IsKeyPress(Keys.NumPad5))
            {
                InsertText("5");
                return;
            }
            if (inputState.IsKeyPress(Keys.NumPad6))
            {
                InsertText("6");
                return;
            }
            if (inputState.IsKeyPress(Keys.NumPad7))
            {
                InsertText("7");
                return;
            }
            if (inputState.IsKeyPress(Keys.NumPad8))
            {
                InsertText("8");
                return;
            }
            if (inputState.IsKeyPress(Keys.NumPad9))
            {
                InsertText("9");
                return;
            }
            // The same paired pattern covers each punctuation key: shifted character first, plain
            // character second.
            if (inputState.IsKeyPress(Keys.OemTilde))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText("~");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.OemTilde))
            {
                InsertText("`");
                return;
            }
            if (inputState.IsKeyPress(Keys.OemMinus))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText("_");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.OemMinus))
            {
                InsertText("-");
                return;
            }
            if (inputState.IsKeyPress(Keys.OemPlus))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText("+");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.OemPlus))
            {
                InsertText("=");
                return;
            }
            if (inputState.IsKeyPress(Keys.OemCloseBrackets))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText("}");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.OemCloseBrackets))
            {
                InsertText("]");
                return;
            }
            if (inputState.IsKeyPress(Keys.OemOpenBrackets))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText("{");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.OemOpenBrackets))
            {
                InsertText("[");
                return;
            }
            if (inputState.IsKeyPress(Keys.OemSemicolon))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText(":");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.OemSemicolon))
            {
                InsertText(";");
                return;
            }
            if (inputState.IsKeyPress(Keys.OemQuotes))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText("\"");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.OemQuotes))
            {
                InsertText("'");
                return;
            }
            if (inputState.IsKeyPress(Keys.OemComma))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText("<");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.OemComma))
            {
                InsertText(",");
                return;
            }
            if (inputState.IsKeyPress(Keys.OemPeriod))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText(">");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.OemPeriod))
            {
                InsertText(".");
                return;
            }
            if (inputState.IsKeyPress(Keys.OemQuestion))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText("?");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.OemQuestion))
            {
                InsertText("/");
                return;
            }
            if (inputState.IsKeyPress(Keys.OemPipe))
            {
                if (inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
                {
                    InsertText("|");
                    return;
                }
            }
            if (inputState.IsKeyPress(Keys.OemPipe))
            {
                InsertText("\\");
                return;
            }
            // Number-pad operators insert fixed characters regardless of shift.
            if (inputState.IsKeyPress(Keys.Add))
            {
                InsertText("+");
                return;
            }
            if (inputState.IsKeyPress(Keys.Subtract))
            {
                InsertText("-");
                return;
            }
            if (inputState.IsKeyPress(Keys.Multiply))
            {
                InsertText("*");
                return;
            }
            if (inputState.IsKeyPress(Keys.Divide))
            {
                InsertText("/");
                return;
            }
            if (inputState.IsKeyPress(Keys.Decimal))
            {
                InsertText(".");
                return;
            }
        }

        /// <summary>
        /// Named tags perform actions and are matched exactly and case-sensitively before any
        /// splitting, so a tag containing a space, such as "Cursor Left", is never split. Any other
        /// tag lists characters separated by a space. The first part is used in the alphabet modes,
        /// and the second part, if present, in Symbols. For example, "q 1" inserts "q", "Q" or "1",
        /// while a one-part tag such as "," inserts "," in every mode.
        /// </summary>
        private void DetermineKey(KeyboardButton keyboardButton)
        {
            if (keyboardButton.tag == "Cursor Left")
            {
                if (carrotPosition > 0)
                {
                    carrotPosition--;
                    carrotAlpha = 1f;
                }
            }
            else if (keyboardButton.tag == "Cursor Right")
            {
                // Lets the caret reach the end of the text but not go past it.
                if (carrotPosition <= Text.Length - 1)
                {
                    carrotPosition++;
                    carrotAlpha = 1f;
                }
            }
            else if (keyboardButton.tag == "Caps Toggle")
            {
                if (keyboardType == KeyboardType.Alphabet)
                {
                    keyboardType = KeyboardType.AlphabetCaps;
                }
                else if (keyboardType == KeyboardType.AlphabetCaps)
                {
                    keyboardType = KeyboardType.Alphabet;
                }
            }
            else if (keyboardButton.tag == "Symbol Toggle")
            {
                if (keyboardType == KeyboardType.Alphabet || keyboardType == KeyboardType.AlphabetCaps)
                {
                    keyboardType = KeyboardType.Symbols;
                }
                else if (keyboardType == KeyboardType.Symbols)
                {
                    keyboardType = KeyboardType.Alphabet;
                }
            }
            else if (keyboardButton.tag == "Done")
            {
                // Raises AcceptedEvent with the current Text and starts the closing animation.
                Accept();
            }
            else if (keyboardButton.tag == "Backspace")
            {
                if (carrotPosition > 0)
                {
                    Text = Text.Remove(carrotPosition - 1, 1);
                    carrotPosition--;
                    carrotAlpha = 1f;
                }
            }
            else if (keyboardButton.tag == "Space")
            {
                Text = Text.Insert(carrotPosition, " ");
                carrotPosition++;
                carrotAlpha = 1f;
            }
            else
            {
                // The caret advances by one after each insert, which keeps it right only when each
                // tag part is a single character.
                string[] tag = keyboardButton.tag.Split(' ');

                if (keyboardType == KeyboardType.Alphabet)
                {
                    Text = Text.Insert(carrotPosition, tag[0]);
                    carrotPosition++;
                    carrotAlpha = 1f;
                }
                else if (keyboardType == KeyboardType.AlphabetCaps)
                {
                    Text = Text.Insert(carrotPosition, tag[0].ToUpper());
                    carrotPosition++;
                    carrotAlpha = 1f;
                }
                else if (keyboardType == KeyboardType.Symbols)
                {
                    if (tag.Length == 2)
                    {
                        Text = Text.Insert(carrotPosition, tag[1]);
                        carrotPosition++;
                        carrotAlpha = 1f;
                    }
                    else
                    {
                        Text = Text.Insert(carrotPosition, tag[0]);
                        carrotPosition++;
                        carrotAlpha = 1f;
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Keeps drawing through the closing animation while the scale shrinks back to 0.
            if (isVisible || backgroundScale != 0)
            {
                // NonPremultiplied blending lets the alpha given in new Color(Color.White, alpha)
                // fade the overlay and the caret directly.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                // Stretches the blank texture over the whole viewport to dim the game behind the
                // panel.
                spriteBatch.Draw(blank, new Rectangle(0, 0, Game.GraphicsDevice.Viewport.Width, Game.GraphicsDevice.Viewport.Height), new Color(Color.White, backgroundAlpha));
                // The origin is the texture centre, so the background grows from the middle of the
                // viewport as backgroundScale rises.
                spriteBatch.Draw(background, new Vector2(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2), null, Color.White, 0f, new Vector2(background.Width / 2, background.Height / 2), backgroundScale, SpriteEffects.None, 0);

                if (backgroundScale == 1)
                {
                    spriteBatch.Draw(ui, new Vector2(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2), null, Color.White, 0f, new Vector2(ui.Width / 2, ui.Height / 2), 1f, SpriteEffects.None, 0);

                    // Drawn before the button strips and glyphs, so the highlight sits beneath
                    // them.
                    DrawSelectedKey();

                    // The strips and glyphs use fixed screen coordinates, while ui and background
                    // are centred on the viewport, so they line up only for the viewport size
                    // those numbers match. The toggles sheet holds four 722x50 rows at y 0, 54,
                    // 108 and 162.
                    spriteBatch.Draw(buttons, new Vector2(39, 316), new Rectangle(0, 0, 722, 50), Color.White);

                    if (keyboardType == KeyboardType.Symbols)
                    {
                        // The middle strip changes with the mode: row 108 for Symbols, row 54
                        // otherwise.
                        spriteBatch.Draw(buttons, new Vector2(39, 374), new Rectangle(0, 108, 722, 50), Color.White);
                    }
                    else
                    {
                        spriteBatch.Draw(buttons, new Vector2(39, 374), new Rectangle(0, 54, 722, 50), Color.White);
                    }
                   
                    spriteBatch.Draw(buttons, new Vector2(39, 432), new Rectangle(0, 162, 722, 50), Color.White);

                    spriteBatch.Draw(bars, new Vector2(145, 447), Color.White);

                    DrawKeyboardGlyphs();
                    DrawText();
                }

                spriteBatch.End();
            }
            base.Draw(gameTime);
        }

        /// <summary>
        /// The title is clipped from its end to fit 722 px less 4 px on each side. The description
        /// is word-wrapped and placed one line height plus 2 px below the title. Text is clipped
        /// from its start, so the most recently typed end stays visible.
        /// </summary>
        private void DrawText()
        {
            spriteBatch.DrawString(font19, ClipText(font19, title, 722, 4), new Vector2(35, 90), Color.White);
            spriteBatch.DrawString(font16, WrapText(font16, desc, 722, 150), new Vector2(38, 90 + font16.MeasureString(" ").Y + 2), Color.White);
            spriteBatch.DrawString(font18, ClipTextRight(font18, Text, 719, 3), new Vector2(43f, 237), Color.Black);

            try
            {
                // The caret's x is 43 plus the width of the text before the caret, clamped to
                // 43..756. For text longer than the box, the clamp pins the caret at the right
                // edge. If this throws, only the caret is skipped for this frame.
                spriteBatch.Draw(carrot, new Vector2(MathHelper.Clamp(43 + font18.MeasureString(Text.Substring(0, carrotPosition)).X, 43, 756), 241), new Color(Color.White, carrotAlpha));
            }
            catch
            { }
        }

        /// <summary>
        /// Drops one character from the end and measures again until the width fits Width - 2 *
        /// pixelBuffer; for 722 and 4, the limit is 714 px. A string that already fits, including
        /// an empty one, comes back unchanged.
        /// </summary>
        private string ClipText(SpriteFont font, string text, int Width, int pixelBuffer)
        {
            int clipCount = text.Length;

            string clippedText = text.Substring(0, clipCount);
            Vector2 measureSize = font.MeasureString(clippedText);

            while (measureSize.X > Width - pixelBuffer * 2)
            {
                clipCount--;

                clippedText = text.Substring(0, clipCount);
                measureSize = font.MeasureString(clippedText);
            }

            return clippedText;
        }

        /// <summary>
        /// Works the same way as ClipText but keeps the last clipCount characters. If "abcdef" is
        /// one character too wide, it returns "bcdef".
        /// </summary>
        private string ClipTextRight(SpriteFont font, string text, int Width, int pixelBuffer)
        {
            int clipCount = text.Length;

            string clippedText = text.Substring(0, clipCount);
            Vector2 measureSize = font.MeasureString(clippedText);

            while (measureSize.X > Width - pixelBuffer * 2)
            {
                clipCount--;

                clippedText = text.Substring(text.Length - clipCount, clipCount);
                measureSize = font.MeasureString(clippedText);
            }

            return clippedText;
        }

        /// <summary>
        /// Greedy word wrap on single spaces. Each word is appended with a trailing space. A new
        /// line starts when the word would reach maxLineWidth, and any word too wide on its own is
        /// not broken. textHeight starts at one line. If a line is 25 px high and maxTextHeight is
        /// 150, heights go 25, 50, 75, 100, 125; a sixth line would reach 150, so the rest of the
        /// words are dropped.
        /// </summary>
        private String WrapText(SpriteFont spriteFont, String text, float maxLineWidth, float maxTextHeight)
        {
            string[] words = text.Split(' ');
            StringBuilder sb = new StringBuilder();

            float lineWidth = 0f;
            float textHeight = 0f;
            float wordSpace = spriteFont.MeasureString(" ").X;
            textHeight = spriteFont.MeasureString(" ").Y;

            foreach (string word in words)
            {
                Vector2 size = spriteFont.MeasureString(word);

                if (lineWidth + size.X < maxLineWidth)
                {
                    sb.Append(word + " ");
                    lineWidth += size.X + wordSpace;
                }
                else
                {
                    if (textHeight + size.Y >= maxTextHeight)
                    {
                        break;
                    }
                    sb.Append("\n" + word + " ");
                    lineWidth = size.X + wordSpace;
                    textHeight += size.Y;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// One full-layout glyph texture per mode, drawn over the button strips.
        /// </summary>
        private void DrawKeyboardGlyphs()
        {
            Texture2D tempTexture;

            switch (keyboardType)
            {
                case KeyboardType.Alphabet:
                    tempTexture = alphabet;
                    break;
                case KeyboardType.AlphabetCaps:
                    tempTexture = alphabetCaps;
                    break;
                case KeyboardType.Symbols:
                    tempTexture = symbols;
                    break;
                default:
                    // KeyboardType only takes the three handled values elsewhere in this class, so
                    // this branch marks an unexpected state.
                    throw new Exception("Invalid keyboard type");
            }

            spriteBatch.Draw(tempTexture, new Vector2(145, 316), Color.White);
        }

        /// <summary>
        /// Picks the highlight shape from the selected button's type and draws it at that button's
        /// configured position. If no button occupies the selected cell, the selection resets to
        /// (1, 0), and the highlight appears on the next frame.
        /// </summary>
        private void DrawSelectedKey()
        {
            if (GetKeyboardButton(selectedButton) != null)
            {
                Texture2D tempTex;

                switch (GetKeyboardButton(selectedButton).buttonType)
                {
                    case KeyboardButtonType.Bar:
                        tempTex = selectedBar;
                        break;
                    case KeyboardButtonType.Key:
                        tempTex = selectedKey;
                        break;
                    case KeyboardButtonType.Toggle:
                        tempTex = selectedToggle;
                        break;
                    default:
                        throw new Exception("Invalid Button Type");
                }

                spriteBatch.Draw(tempTex, GetKeyboardButton(selectedButton).keyPosition, Color.White);
            }
            else
            {
                selectedButton = new Vector2(1, 0);
            }
        }

        /// <summary>
        /// Ignored while the panel is already open. During the closing animation isVisible is
        /// false, so calling Show restarts the opening from scale 0. It resets the selection, mode,
        /// text and caret, and binds input to the given controller.
        /// </summary>
        public void Show(string Title, string Description, PlayerIndex playerIndex)
        {
            if (!isVisible)
            {
                this.title = Title;
                this.desc = Description;
                selectedButton = new Vector2(1, 0);

                backgroundScale = 0;
                backgroundAlpha = 0;

                Visible = true;
                isVisible = true;

                this.playerIndex = playerIndex;
                keyboardType = KeyboardType.Alphabet;

                Text = "";
                carrotPosition = 0;

                switch (playerIndex)
                {
                    case PlayerIndex.One:
                        playerIndexInt = 0;
                        break;
                    case PlayerIndex.Two:
                        playerIndexInt = 1;
                        break;
                    case PlayerIndex.Three:
                        playerIndexInt = 2;
                        break;
                    case PlayerIndex.Four:
                        playerIndexInt = 3;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Handlers run while isVisible is still true, so a Show called from inside a handler is
        /// ignored. Once they return, the panel closes, and Update shrinks and hides it.
        /// </summary>
        public void Cancel()
        {
            if (isVisible)
            {
                if (CanceledEvent != null)
                {
                    CanceledEvent();
                }

                isVisible = false;
            }
        }

        /// <summary>
        /// Same order as Cancel: AcceptedEvent receives Text first, then isVisible is cleared.
        /// </summary>
        private void Accept()
        {
            if (isVisible)
            {
                if (AcceptedEvent != null)
                {
                    AcceptedEvent(Text);
                }

                isVisible = false;
            }
        }

        /// <summary>
        /// Rows 0 to 3 have columns 0 to 11, and row 4 has columns 0 to 3. Moving left wraps to the
        /// last column of the row. Afterwards, cells (0,4), (3,4), (0,1) and (11,1) are redirected
        /// to the row above. For example, (1,4) moves to (0,4) and becomes (0,3), and (1,1) moves
        /// to (0,1) and becomes (0,0).
        /// </summary>
        private void SelectLeft()
        {
            int newX = (int)selectedButton.X;
            int newY = (int)selectedButton.Y;

            if (newY != 4)
            {
                if (newX > 0)
                {
                    newX--;
                }
                else
                {
                    newX = 11;
                }
            }
            else
            {
                if (newX > 0)
                {
                    newX--;
                }
                else
                {
                    newX = 3;
                }
            }

            if (newY == 4 && newX == 0)
            {
                newY = 3;
            }
            else if (newY == 4 && newX == 3)
            {
                newY = 3;
            }
            else if (newY == 1 && newX == 0)
            {
                newY = 0;
            }
            else if (newY == 1 && newX == 11)
            {
                newY = 0;
            }

            selectedButton = new Vector2(newX, newY);
        }

        /// <summary>
        /// Mirrors SelectLeft, except that reaching column 3 of row 4 jumps to (11,3). For example,
        /// (2,4) moves to (3,4) and becomes (11,3), and (11,2) wraps to (0,2).
        /// </summary>
        private void SelectRight()
        {
            int newX = (int)selectedButton.X;
            int newY = (int)selectedButton.Y;

            if (newY != 4)
            {
                if (newX < 11)
                {
                    newX++;
                }
                else
                {
                    newX = 0;
                }
            }
            else
            {
                if (newX < 3)
                {
                    newX++;
                }
                else
                {
                    newX = 0;
                }
            }

            if (newY == 4 && newX == 0)
            {
                newY = 3;
            }
            else if (newY == 4 && newX == 3)
            {
                newY = 3;
                newX = 11;
            }
            else if (newY == 1 && newX == 0)
            {
                newY = 0;
            }
            else if (newY == 1 && newX == 11)
            {
                newY = 0;
            }

            selectedButton = new Vector2(newX, newY);
        }

        /// <summary>
        /// Column 1 of row 4 lines up with columns 1 to 5 above it, and column 2 with columns 6 to
        /// 10. Going up from (2,4) lands on (6,3), and from (1,4) on (1,3). From row 0, up wraps to
        /// row 4: (7,0) becomes (2,4), (0,0) ends at (0,3), and (11,0) goes straight to (11,3).
        /// </summary>
        private void SelectUp()
        {
            int newX = (int)selectedButton.X;
            int newY = (int)selectedButton.Y;

            if (newY == 0 && newX == 11)
            {
                newY = 3;
                newX = 11;
            }
            else if (newY > 0)
            {
                if (newY == 4 && newX == 2)
                {
                    newX = 6;
                }
                else if (newY == 4 && newX == 1)
                {
                    newX = 1;
                }

                newY--;
            }
            else
            {
                if (newY == 4 && newX == 2)
                {
                    newX = 6;
                }
                else if (newY == 4 && newX == 1)
                {
                    newX = 1;
                }

                newY = 4;
            }

            // Maps a wide-row column onto row 4's coarse columns: 6 to 10 become 2, and 1 to 5
            // become 1.
            if (newY == 4 && newX > 5 && newX < 11)
            {
                newX = 2;
            }
            else if (newY == 4 && newX <= 5 && newX > 0)
            {
                newX = 1;
            }

            if (newY == 4 && newX == 0)
            {
                newY = 3;
            }
            else if (newY == 4 && newX == 3)
            {
                newY = 3;
            }
            else if (newY == 1 && newX == 0)
            {
                newY = 0;
            }
            else if (newY == 1 && newX == 11)
            {
                newY = 0;
            }

            selectedButton = new Vector2(newX, newY);
        }

        /// <summary>
        /// Going down from row 3 into row 4 uses the same column mapping, so (8,3) becomes (2,4)
        /// and (3,3) becomes (1,4). Columns 0 and 11 skip ahead: from row 3 they wrap to row 0, and
        /// from row 0 they jump to row 2, so (0,0) becomes (0,2) and (11,3) becomes (11,0). From
        /// row 4, down returns to row 0, with (2,4) going to (6,0).
        /// </summary>
        private void SelectDown()
        {
            int newX = (int)selectedButton.X;
            int newY = (int)selectedButton.Y;

            if (newY < 4)
            {
                if (newY == 4 && newX == 2)
                {
                    newX = 6;
                }
                else if (newY == 4 && newX == 1)
                {
                    newX = 1;
                }
                else
                {
                    if (newY == 3 && (newX == 0 || newX == 11))
                    {
                        newY = 0;
                    }
                    else if (newY == 0 && (newX == 0 || newX == 11))
                    {
                        newY = 1;
                    }
                }

                // Runs after the adjustments above, so a cell that was set to row 0 ends up on row
                // 1 here, and the fix-ups below may move it again.
                newY++;
            }
            else
            {
                if (newY == 4 && newX == 2)
                {
                    newX = 6;
                }
                else if (newY == 4 && newX == 1)
                {
                    newX = 1;
                }
                else
                {
                    if (newY == 3 && (newX == 0 || newX == 11))
                    {
                        newY = 0;
                    }
                    else if (newY == 0 && (newX == 0 || newX == 11))
                    {
                        newY = 1;
                    }
                }

                newY = 0;
            }

            if (newY == 4 && newX > 5 && newX < 11)
            {
                newX = 2;
            }
            else if (newY == 4 && newX <= 5 && newX > 0)
            {
                newX = 1;
            }

            if (newY == 4 && newX == 0)
            {
                newY = 3;
            }
            else if (newY == 4 && newX == 3)
            {
                newY = 3;
            }
            else if (newY == 1 && newX == 0)
            {
                newY = 0;
            }
            else if (newY == 1 && newX == 11)
            {
                newY = 0;
            }

            selectedButton = new Vector2(newX, newY);
        }

        /// <summary>
        /// Uppercases the string in caps mode or while either shift key is held. This only affects
        /// letters, since the shifted symbols are already chosen by HandleKeyboard. The caret
        /// advances by one, which fits the single-character strings passed in.
        /// </summary>
        private void InsertText(string text)
        {
            if (keyboardType == KeyboardType.AlphabetCaps || inputState.IsKeyDown(Keys.LeftShift) || inputState.IsKeyDown(Keys.RightShift))
            {
                text = text.ToUpper();
            }

            Text = Text.Insert(carrotPosition, text);
            carrotPosition++;
            carrotAlpha = 1f;
        }

        /// <summary>
        /// Linear search with exact Vector2 equality against the parsed KeyIndex values. It returns
        /// null when no button has that index.
        /// </summary>
        private KeyboardButton GetKeyboardButton(Vector2 index)
        {
            foreach (KeyboardButton button in keyboardButtons)
            {
                if (button.keyIndex == index)
                {
                   return button;
                }
            }

            return null;
        }
    }
}
