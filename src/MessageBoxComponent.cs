/*
 * Draws a centered message panel over a darkened screen and turns keyboard or gamepad input into
 * accept or cancel events. Show stores the text and button set and starts the open animation.
 * Update grows the panel scale toward 1 and the blackout alpha toward 0.5, or shrinks them after
 * Accept or Cancel, and stops drawing once the scale reaches 0. Input comes from an InputState
 * that the constructor adds to the game's components, and it is acted on only while the panel is
 * fully open.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XNAKeyboard
{
	public class MessageBoxComponent : DrawableGameComponent
	{
		InputState inputState;

		SpriteBatch spriteBatch;
		SpriteFont font16;
		SpriteFont font18;
		SpriteFont font19;

		Texture2D background;
		Texture2D blank;
		Texture2D msgOK;
		Texture2D msgAcceptCancel;

		public string title = "";
		public string desc = "";

		private float backgroundScale = 0.0f;
		private float backgroundAlpha = 0.0f;

		private PlayerIndex playerIndex;

		public MessageBoxButtons msgButtons;

		/// <summary>
		/// True while the box is open or opening; Visible stays true through the close animation so
		/// the panel can shrink on screen.
		/// </summary>
		private bool isVisible = false;

		#region Events

		public delegate void Accepted();
		public event Accepted AcceptedEvent;

		public delegate void Canceled();
		public event Canceled CanceledEvent;

		#endregion

		public MessageBoxComponent(Game game)
			: base(game)
		{
			inputState = new InputState(game);
			// Registering the tracker lets the game update it each frame; without it, the press
			// checks in Update would never see new input.
			Game.Components.Add(inputState);
		}

		public override void Initialize()
		{
			base.Initialize();
		}

		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(Game.GraphicsDevice);
			font16 = Game.Content.Load<SpriteFont>(@"KeyboardContent\font16");
			font18 = Game.Content.Load<SpriteFont>(@"KeyboardContent\font18");
			font19 = Game.Content.Load<SpriteFont>(@"KeyboardContent\font19");
			background = Game.Content.Load<Texture2D>(@"KeyboardContent\messageBackground");
			msgOK = Game.Content.Load<Texture2D>(@"KeyboardContent\messageOK");
			msgAcceptCancel = Game.Content.Load<Texture2D>(@"KeyboardContent\messageAcceptCancel");
			blank = Game.Content.Load<Texture2D>(@"KeyboardContent\blank");


			base.LoadContent();
		}

		public override void Update(GameTime gameTime)
		{
            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
			if (isVisible)
			{
                // Opening takes 0.15 s for the scale, and alpha rises at 1 per 0.35 s but is
                // clamped at 0.5, so it peaks after 0.175 s. Closing takes 0.2 s for the scale.
                backgroundScale += delta / 0.15f;
                backgroundAlpha += delta / 0.35f;
			}
			else
			{
                backgroundScale -= delta / 0.2f;
                backgroundAlpha -= delta / 0.35f;
			}

			backgroundScale = MathHelper.Clamp(backgroundScale, 0.0f, 1.0f);
			backgroundAlpha = MathHelper.Clamp(backgroundAlpha, 0.0f, 0.5f);

			// Setting Visible false stops only Draw; Update keeps running, so a later Show can
			// reopen the box.
			if (backgroundScale == 0.0f)
				Visible = false;

			//Handle input
			if (backgroundScale == 1.0f && msgButtons != MessageBoxButtons.None)
			{
				// Enter accepts on press but Space accepts on release. Once Accept clears
				// isVisible, any further Accept or Cancel call in the same Update does nothing, so
				// at most one event fires per frame.
				if (inputState.IsKeyPress(Keys.Enter) || inputState.IsKeyRelease(Keys.Space))
					Accept();
				if (inputState.IsGamePadButtonPress(Buttons.A, playerIndex))
					Accept();

				if (msgButtons == MessageBoxButtons.AcceptCancel)
				{
					if (inputState.IsKeyPress(Keys.Escape))
						Cancel();
					if (inputState.IsGamePadButtonPress(Buttons.B, playerIndex))
						Cancel();
				}
			}

			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

			//Blackout
			spriteBatch.Draw(blank, new Rectangle(0, 0, Game.GraphicsDevice.Viewport.Width, Game.GraphicsDevice.Viewport.Height), 
				new Color(Color.White, backgroundAlpha));

			//Draw background
			spriteBatch.Draw(background, new Vector2(Game.GraphicsDevice.Viewport.Width/2,
				Game.GraphicsDevice.Viewport.Height/2), null, Color.White, 0.0f, new Vector2(background.Width/2, 
				background.Height/2), backgroundScale, SpriteEffects.None, 0.0f);

			if (backgroundScale == 1.0f)
			{
				//Draw accept/cancel
				if (msgButtons == MessageBoxButtons.AcceptCancel)
					spriteBatch.Draw(msgAcceptCancel, new Vector2(Game.GraphicsDevice.Viewport.Width / 2,
						Game.GraphicsDevice.Viewport.Height / 2), null, Color.White, 0.0f, new Vector2(msgAcceptCancel.Width / 2,
						msgAcceptCancel.Height / 2), backgroundScale, SpriteEffects.None, 0.0f);
				else if (msgButtons == MessageBoxButtons.OK)
					spriteBatch.Draw(msgOK, new Vector2(Game.GraphicsDevice.Viewport.Width / 2,
						Game.GraphicsDevice.Viewport.Height / 2), null, Color.White, 0.0f, new Vector2(msgOK.Width / 2,
						msgOK.Height / 2), backgroundScale, SpriteEffects.None, 0.0f);

				//Draw title
				spriteBatch.DrawString(font19, ClipText(font19, title, 630, 0),new 
					Vector2(89, 155), Color.White);

				//Draw text
				spriteBatch.DrawString(font16, WrapText(font16, desc, 630.0f, 250.0f),
					new Vector2(91, 164 + font16.MeasureString(" ").Y + 2), Color.White);
			}


			spriteBatch.End();


			

			base.Draw(gameTime);
		}

		/// <summary>
		/// Drops characters from the end until the measured width fits in Width minus pixelBuffer
		/// on each side; with Width 630 and buffer 0, the title is cut to at most 630 pixels.
		/// </summary>
		private string ClipText(SpriteFont font, string text,int Width,int pixelBuffer)
		{
			int length = text.Length;
			string cText = text.Substring(0, length);
			Vector2 size = font.MeasureString(cText);

			while (size.X > (Width - (pixelBuffer * 2)))
			{
				length -= 1;
				cText = text.Substring(0,length);
				size = font.MeasureString(cText);
			}

			return cText;
		}

		private string ClipTextRight(SpriteFont font, string text, int Width, int pixelBuffer)
		{
			int length = text.Length;
			string cText = text.Substring(0, length);
			Vector2 size = font.MeasureString(cText);

			while (size.X > (Width - (pixelBuffer * 2)))
			{
				length -= 1;
				cText = text.Substring(text.Length-length, length);
				size = font.MeasureString(cText);
			}

			return cText;
		}

		/// <summary>
		/// Greedy word wrap: a word joins the current line while the width stays under
		/// maxLineWidth, otherwise it starts a new line if the height stays under maxTextHeight,
		/// and once that fails every remaining word is dropped. Height starts at one line, so with
		/// a 25-pixel line and a limit of 250, nine lines fit.
		/// </summary>
		private string WrapText(SpriteFont spriteFont, string text, float maxLineWidth, float maxTextHeight)
		{
			string[] words = text.Split(' ');
			StringBuilder sb = new StringBuilder();
			float lineWidth = 0.0f;
			float textHeight = 0.0f;

			float spaceWidth = spriteFont.MeasureString(" ").X;
			textHeight = spriteFont.MeasureString(" ").Y;

			foreach (string word in words)
			{
				Vector2 size = spriteFont.MeasureString(word);

				// A single word wider than the line still goes on its own line, since the width
				// check only decides whether to break.
				if (lineWidth + size.X < maxLineWidth)
				{
					sb.Append(word + " ");
					lineWidth += size.X + spaceWidth;
				}
				else
				{
					if (textHeight + size.Y < maxTextHeight)
					{
						sb.Append("\n" + word + " ");
						lineWidth = size.X + spaceWidth;
						textHeight += size.Y;

					}
					else
					{
						//Out of space
						break;
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Ignored while the box is open or opening. Once the box is closed it restarts from zero,
		/// even partway through the close animation.
		/// </summary>
		public void Show(string Title, string Description,MessageBoxButtons buttons,PlayerIndex playerIndex)
		{
			if (!isVisible)
			{
				title = Title;
				desc = Description;
				backgroundScale = 0.0f;
				backgroundAlpha = 0.0f;
				Visible = true;
				isVisible = true;
				msgButtons = buttons;
				this.playerIndex = playerIndex;
			}
		}

		/// <summary>
		/// Raises CanceledEvent before clearing isVisible, so handlers run while the box still
		/// counts as open, and then the close animation starts.
		/// </summary>
		public void Cancel()
		{
			if (isVisible)
			{
				//Send event
				if (CanceledEvent != null)
					CanceledEvent();

				isVisible = false;
			}
		}

		public void Accept()
		{
			if (isVisible)
			{
				//Send event
				if (AcceptedEvent != null)
					AcceptedEvent();

				isVisible = false;
			}
		}
	}
}
