using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XNAKeyboard.Tests
{
    /// <summary>
    /// One real Game for the whole test run: the example game, with its 800x600 GraphicsDevice and
    /// its own components. Tests add their components beside those. It lives on its own
    /// thread, and every test hands its work to that thread through Run, so all GL work stays on
    /// the thread that made the Game.
    /// </summary>
    public class GameFixture : IDisposable
    {
        /// <summary>
        /// A quarter of a second: long enough for one Update to open either panel fully.
        /// </summary>
        public static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.25));

        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly Thread thread;

        public Game Game { get; private set; }

        public GameFixture()
        {
            thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.Start();
            Run(() =>
            {
                Game = new ExampleGame();
                Game.RunOneFrame();
            });
        }

        public void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                done.Wait();
            }
            error?.Throw();
        }

        /// <summary>
        /// One frame: the keys and the pad buttons of player one that are down are set through the
        /// InputState's state fields, the last frame's states become the old ones, and the
        /// component updates.
        /// </summary>
        public void Step(InputState input, GameComponent component, Keys[] keys, params Buttons[] buttons)
        {
            Run(() =>
            {
                input.mOldKeyboardState = input.mCurrentKeyboardState;
                input.mCurrentKeyboardState = new KeyboardState(keys);
                input.mOldGamePadState[0] = input.mCurrentGamePadState[0];
                input.mCurrentGamePadState[0] = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, buttons);
                component.Update(Frame);
            });
        }

        /// <summary>
        /// A frame with the keys down, then a frame with them up.
        /// </summary>
        public void Press(InputState input, GameComponent component, params Keys[] keys)
        {
            Step(input, component, keys);
            Step(input, component, new Keys[0]);
        }

        public void Press(InputState input, GameComponent component, Buttons button)
        {
            Step(input, component, new Keys[0], button);
            Step(input, component, new Keys[0]);
        }

        public void Dispose()
        {
            Run(() => Game.Dispose());
            work.CompleteAdding();
            thread.Join();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
