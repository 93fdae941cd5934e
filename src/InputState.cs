/*
 * Polls gamepads, keyboard and mouse once per frame, keeping the current and the previous frame's
 * state so callers can tell a press or release from a hold. Initialize takes a first reading. Each
 * Update moves current to old, reads again, and adds the frame's elapsed seconds to a held-time
 * table for each key and button, resetting an entry to zero while it is up. The query methods only
 * read these stored states, so they report what the last Update saw.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace XNAKeyboard
{
	public class InputState : GameComponent
	{
		/// <summary>
		/// Also the number of PlayerIndex values, with One to Four casting to 0 to 3, so
		/// (int)player indexes every per-player array.
		/// </summary>
		public static readonly int mMaxInputs = 4;

		public InputState(Game game)
			: base(game)
		{
		}

		//Gamepad cache
		public GamePadState[] mCurrentGamePadState = new GamePadState[mMaxInputs];
		public GamePadState[] mOldGamePadState = new GamePadState[mMaxInputs];
		/// <summary>
		/// This holds null entries until Initialize replaces it, so TimeButtonDown called before
		/// Initialize fails.
		/// </summary>
		public Dictionary<Buttons, float>[] mGamePadCache = new Dictionary<Buttons, float>[mMaxInputs];

        //Keyboard cache
        public KeyboardState mCurrentKeyboardState;
        public KeyboardState mOldKeyboardState;
        /// <summary>
        /// Only Update fills this; before the first Update it is empty, so TimeKeyDown throws for
        /// any key.
        /// </summary>
        public Dictionary<Keys, float> mKeyboardCache;

		//Mouse cache
		public MouseState mCurrentMouseState;
		public MouseState mOldMouseState;
		public Dictionary<MouseButtons, float> mMouseCache;

		/// <summary>
		/// Seeds the current states from a real read, which the first Update hands on to the old
		/// states, so it compares against actual input rather than a default state.
		/// </summary>
		public override void Initialize()
		{
			//Gamepad
			mGamePadCache = new Dictionary<Buttons, float>[]{new Dictionary<Buttons, float>(), 
				new Dictionary<Buttons, float>(), new Dictionary<Buttons, float>(),new Dictionary<Buttons, float>()};
			for (int i = 0; i < mMaxInputs; i++)
				mCurrentGamePadState[i] = GamePad.GetState((PlayerIndex)Enum.GetValues(typeof(PlayerIndex)).GetValue(i));


            //Keyboard
            mCurrentKeyboardState = Keyboard.GetState();
            mKeyboardCache = new Dictionary<Keys, float>();

			//Mouse
			mCurrentMouseState = Mouse.GetState();
			mMouseCache = new Dictionary<MouseButtons, float>();

			base.Initialize();
		}

		/// <summary>
		/// Update the cache
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;

			//Update GamePad 
			mOldGamePadState = mCurrentGamePadState;
			// A fresh array is needed because the old field now points at the previous array;
			// refilling that array in place would make old and current identical, and the press
			// and release checks would never fire.
			mCurrentGamePadState = new GamePadState[mMaxInputs];
			for (int i = 0; i < mMaxInputs; i++)
				mCurrentGamePadState[i] = GamePad.GetState((PlayerIndex)Enum.GetValues(typeof(PlayerIndex)).GetValue(i));
			// Held time accumulates in seconds: at 60 frames per second, a button down for 30
			// consecutive Updates reads about 0.5, and one Update with it up resets it to 0.
			for (int i = 0; i < mMaxInputs; i++)
			{
				foreach (Buttons b in Enum.GetValues(typeof(Buttons)))
				{
					try
					{
						if (this.IsGamePadButtonDown(b, (PlayerIndex)Enum.GetValues(typeof(PlayerIndex)).GetValue(i)))
							mGamePadCache[i][b] = mGamePadCache[i].GetValueOrDefault(b) + delta;
						else
							mGamePadCache[i][b] = 0.0f;
					}
					catch
					{ }
				}
			}


			
			//Update Keyboard 
			mOldKeyboardState = mCurrentKeyboardState;
			mCurrentKeyboardState = Keyboard.GetState();
			foreach (Keys key in Enum.GetValues(typeof(Keys)))
			{
                    // IsKeyDown reads the state just fetched, so this frame counts toward the held
                    // time.
                    if (this.IsKeyDown(key))
                        mKeyboardCache[key] = mKeyboardCache.GetValueOrDefault(key) + delta;
                    else
                        mKeyboardCache[key] = 0.0f;
			}
			

			
			//Update Mouse 
			mOldMouseState = mCurrentMouseState;
			mCurrentMouseState = Mouse.GetState();
			
			
			base.Update(gameTime);
		}


		
		/// <summary>
		/// Returns the seconds the button has been held as of the last Update, or 0 if it is up.
		/// </summary>
		public float TimeButtonDown(Buttons button, PlayerIndex player)
		{
			return mGamePadCache[(int)player][button];
		}

		/// <summary>
		/// True only on the first Update after the button goes up; the next Update copies the up
		/// state into old, so it turns false.
		/// </summary>
		public bool IsGamePadButtonRelease(Buttons button, PlayerIndex player)
		{
			return mCurrentGamePadState[(int)player].IsButtonUp(button) && mOldGamePadState[(int)player].IsButtonDown(button);
		}

		/// <summary>
		/// The mirror of the release check: true on the one Update where the button first goes
		/// down.
		/// </summary>
		public bool IsGamePadButtonPress(Buttons button, PlayerIndex player)
		{
			return mCurrentGamePadState[(int)player].IsButtonDown(button) && mOldGamePadState[(int)player].IsButtonUp(button);
		}

		public bool IsGamePadButtonDown(Buttons button, PlayerIndex player)
		{
			return mCurrentGamePadState[(int)player].IsButtonDown(button);
		}

		public bool IsGamePadButtonUp(Buttons button, PlayerIndex player)
		{
			return mCurrentGamePadState[(int)player].IsButtonUp(button);
		}

		public Vector2 GamePadThumbstick(PadThumbsticks thumbstick, PlayerIndex player)
		{
			if (thumbstick == PadThumbsticks.Left)
			{
				return mCurrentGamePadState[(int)player].ThumbSticks.Left;
			}
			else if (thumbstick == PadThumbsticks.Right)
			{
				return mCurrentGamePadState[(int)player].ThumbSticks.Right;
			}
			else
			{
				throw new Exception("Invalid parameter.");
			}
		}

		public float GamePadTrigger(PadTriggers trigger, PlayerIndex player)
		{
			if (trigger == PadTriggers.Left)
			{
				return mCurrentGamePadState[(int)player].Triggers.Left;
			}
			else if (trigger == PadTriggers.Right)
			{
				return mCurrentGamePadState[(int)player].Triggers.Right;
			}
			else
			{
				throw new Exception("Invalid parameter.");
			}
		}

		public float TimeKeyDown(Keys key)
		{
			return mKeyboardCache[key];
		}

		public bool IsKeyRelease(Keys key)
		{
			return mCurrentKeyboardState.IsKeyUp(key) && mOldKeyboardState.IsKeyDown(key);
		}

		public bool IsKeyPress(Keys key)
		{
			return mCurrentKeyboardState.IsKeyDown(key) && mOldKeyboardState.IsKeyUp(key);
		}

		public bool IsKeyDown(Keys key)
		{
			return mCurrentKeyboardState.IsKeyDown(key);
		}

		public bool IsKeyUp(Keys key)
		{
			return mCurrentKeyboardState.IsKeyUp(key);
		}

	}
}
