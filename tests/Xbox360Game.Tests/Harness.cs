// Test harness: drives the real Game1 frame by frame on one thread (MonoGame binds its GL and SDL
// work to the first thread that uses it), with SDL's virtual game controller standing in for the pads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Xbox360Game.Tests
{
    /// <summary>
    /// Every test that touches the game runs its body on this one thread, so all game, GL and SDL
    /// calls stay on the thread that first made them. Test parallelization is off for the assembly,
    /// so bodies never overlap.
    /// </summary>
    static class GameThread
    {
        /// <summary>
        /// The queue is never completed, so the worker loop below lives as long as the process.
        /// </summary>
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static GameThread()
        {
            // Takes bodies in the order Run added them and runs each to the end before the next.
            // Being a background thread, it does not keep the test process alive.
            Thread thread = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Blocks the calling test until body has run on the game thread. Any exception from body
        /// is rethrown on the caller with its original stack trace, so an xUnit assertion inside
        /// body fails the test as usual.
        /// </summary>
        public static void Run(Action body)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { body(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    /// <summary>
    /// The values are button indices of the virtual joystick that Pad opens; 5, 7 and 8 are not
    /// used by the tests.
    /// </summary>
    enum Button { A = 0, B = 1, X = 2, Y = 3, Back = 4, Start = 6, LB = 9, RB = 10, Up = 11, Down = 12, Left = 13, Right = 14 }

    /// <summary>
    /// One virtual joystick per instance, which the game sees as a plugged-in pad until Dispose.
    /// </summary>
    sealed class Pad : IDisposable
    {
        const string L = "libSDL2-2.0.so.0";
        [DllImport(L)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(L)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(L)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(L)] static extern int SDL_JoystickDetachVirtual(int deviceIndex);
        [DllImport(L)] static extern int SDL_NumJoysticks();
        [DllImport(L)] static extern int SDL_JoystickGetDeviceInstanceID(int deviceIndex);
        [DllImport(L)] static extern int SDL_JoystickInstanceID(IntPtr joystick);
        [DllImport(L)] static extern void SDL_JoystickClose(IntPtr joystick);

        IntPtr handle;

        public Pad()
        {
            // Attaches a virtual joystick with 6 axes, 15 buttons and no hats, and opens it by the
            // device index that the attach call returns.
            handle = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
        }

        public void Set(Button b, bool down)
        {
            // Only records the button state in SDL. The game sees it after the next Driver.Frames
            // pumps events.
            SDL_JoystickSetVirtualButton(handle, (int)b, (byte)(down ? 1 : 0));
        }

        /// <summary>Unplugs the pad.</summary>
        public void Dispose()
        {
            // A second Dispose does nothing. This matters because Driver.Dispose disposes every
            // pad it plugged, including one a test has already unplugged.
            if (handle == IntPtr.Zero) return;
            int id = SDL_JoystickInstanceID(handle);
            SDL_JoystickClose(handle);
            handle = IntPtr.Zero;
            // Detaching needs a device index, not an instance id, so the loop looks for the
            // current index whose instance id matches the closed joystick.
            for (int i = 0; i < SDL_NumJoysticks(); i++)
            {
                if (SDL_JoystickGetDeviceInstanceID(i) == id) SDL_JoystickDetachVirtual(i);
            }
        }
    }

    /// <summary>
    /// Runs Game1 by hand: each frame pumps SDL events, then calls RunOneFrame. Private members of
    /// the game are read and written by reflection. Build, use and dispose it on GameThread only.
    /// </summary>
    sealed class Driver : IDisposable
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        public readonly Game1 Game;
        public readonly string SaveRoot;
        readonly object platform;
        readonly MethodInfo pump;
        readonly List<Pad> pads = new List<Pad>();

        /// <summary>Starts the game with its saves in saveRoot (a new folder when null).</summary>
        public Driver(string saveRoot = null)
        {
            SaveRoot = saveRoot ?? Directory.CreateTempSubdirectory("xbox360game").FullName;
            // Points the platform's data folder at SaveRoot, so saves go under SaveRoot/SavedGames
            // as SaveFile spells out. Tests never share a save unless one passes the same root
            // again.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", SaveRoot);
            Game = new Game1();
            // With the fixed time step off, each RunOneFrame runs one update without waiting for
            // the step to come round.
            Game.IsFixedTimeStep = false;
            // The platform object and its SdlRunLoop method are private to MonoGame. They are
            // fetched once here and reused by every frame.
            platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", Any).GetValue(Game);
            pump = platform.GetType().GetMethod("SdlRunLoop", Any);
            // Runs one frame up front so the game is initialized before any test step.
            Frames(1);
        }

        public string SaveFile
        {
            // Built from the game's own container and file names, under the SavedGames folder of
            // SaveRoot.
            get { return Path.Combine(SaveRoot, "SavedGames", Get<string>(Game, "STORAGECONTAINER"), Get<string>(Game, "PATHNAME")); }
        }

        public Pad Plug()
        {
            Pad pad = new Pad();
            pads.Add(pad);
            // Three frames let the game handle the device being added before the pad is pressed.
            Frames(3);
            return pad;
        }

        public void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                // Pumps SDL events first, so pad changes made since the last frame are visible to
                // this frame's update.
                pump.Invoke(platform, null);
                Game.RunOneFrame();
            }
        }

        public void Until(Func<bool> done, int max = 3000)
        {
            // done is checked before each frame, and the loop stops as soon as it holds. The
            // message of the final assertion gives the game's phase, sub-phase and mode at the
            // point the loop gave up.
            for (int i = 0; i < max && !done(); i++) Frames(1);
            Assert.True(done(), "the game did not get there in " + max + " frames; phase " + Phase + "." + SubPhase + " mode " + ComData.gameMode);
        }

        public void Press(Pad pad, Button b, int hold = 2)
        {
            // Holds the button for the hold count of frames, then releases it for two. The next
            // Press therefore reads as a new press, not a held key. With a hold of 1, a move key
            // steps a single cell.
            pad.Set(b, true);
            Frames(hold);
            pad.Set(b, false);
            Frames(2);
        }

        // --- the game's own state
        public byte Phase { get { return Get<byte>(Game, "mainPhase"); } }
        public byte SubPhase { get { return Get<byte>(Game, "subPhase"); } }
        public cComData ComData { get { return Get<cComData>(Game, "comData"); } }
        public cSound Sound { get { return Get<cSound>(Game, "sound"); } }
        public cField Field(int n) { return Get<cField[]>(Game, "field")[n]; }
        public static byte FieldPhase(cField f) { return Get<byte>(f, "mainPhase"); }
        /// <summary>
        /// The game's delay count is zero once its current wait has run out.
        /// </summary>
        bool Idle { get { return Get<cDelay>(Game, "delay").Count == 0; } }

        /// <summary>Waits for the mode menu of the title, ready for input.</summary>
        public void ToMenu()
        {
            Until(() => Phase == 2 && SubPhase == 1 && Idle);
            Frames(1); // the menu reads every key once, so a press held before it counts as released
        }

        /// <summary>From the mode menu: picks the mode with pad 1 (and joins pad 2) and waits for play.</summary>
        public void StartGame(Pad first, byte mode, Pad second = null)
        {
            ToMenu();
            // Presses Down as many times as the mode's number, so the cursor must start on the
            // first mode, as it does when the menu opens.
            for (int i = 0; i < mode; i++) Press(first, Button.Down);
            Press(first, Button.A);
            if (second != null)
            {
                // SubPhase 9 is where the second pad is asked to join. Waiting for the delay to
                // run out keeps the joining press from landing before the game reads input.
                Until(() => SubPhase == 9 && Idle);
                Press(second, Button.A);
            }
            Until(() => Phase == 4);
        }

        /// <summary>Waits until field n is in phase, with its own delay run out.</summary>
        public void FieldTo(int n, byte phase, int max = 3000)
        {
            Until(() => FieldPhase(Field(n)) == phase && Get<cDelay>(Field(n), "delay").Count == 0, max);
        }

        public void Dispose()
        {
            foreach (Pad p in pads) p.Dispose();
            Frames(1);
            Game.Dispose();
            // Disposing a Game closes OpenAL but leaves it marked as started; let the next game open it again.
            FieldOf(typeof(Microsoft.Xna.Framework.Audio.SoundEffect), "_systemState").SetValue(null, 0);
        }

        // --- reflection on private members, searched from the object's own type upward
        static FieldInfo FieldOf(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                // DeclaredOnly, together with the walk up the base types, finds private fields
                // declared on a base class, which a plain GetField on the derived type does not
                // return.
                FieldInfo f = t.GetField(name, Any | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new MissingFieldException(name);
        }

        public static T Get<T>(object o, string name)
        {
            // The cast unboxes, so T must be the field's exact type; for example, reading a byte
            // field as int throws.
            return (T)FieldOf(o.GetType(), name).GetValue(o);
        }

        public static void Set(object o, string name, object value)
        {
            FieldOf(o.GetType(), name).SetValue(o, value);
        }

        /// <summary>
        /// Picks the first method, from the object's own type upward, whose name and parameter
        /// count match. Argument types are not compared, so between overloads with the same count,
        /// whichever the search meets first wins.
        /// </summary>
        public static object Call(object o, string name, params object[] args)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Any | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == args.Length) return m.Invoke(o, args);
                }
            }
            throw new MissingMethodException(name);
        }
    }
}
