// Stand-in for the Xbox LIVE Guide, sign-in and marketplace (Microsoft.Xna.Framework.GamerServices),
// which exist only on the console. It is not a rebuild of those services: nobody is ever signed in,
// the game always runs as the unpaid trial, no purchase can be made, the storage selector hands back
// the one local storage device at once, and the on-screen keyboard and message box use the console.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }

    public static class Guide
    {
        static volatile bool isVisible;

        /// <summary>True unless a test's own call sets it: this stand-in always answers unpaid.</summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        public static bool IsVisible
        {
            get { return isVisible; }
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return Complete(new GuideResult(state, StorageDevice.Local), callback);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)((GuideResult)result).Value;
        }

        /// <summary>
        /// The on-screen keyboard: shows the texts on the console and reads one line from standard
        /// input on a background thread; the end of input is a cancel.
        /// </summary>
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            GuideResult result = new GuideResult(state, null);
            isVisible = true;
            Console.WriteLine(title);
            Console.WriteLine(description);
            Console.WriteLine(defaultText);
            Thread thread = new Thread(() =>
            {
                try
                {
                    result.Value = Console.In.ReadLine();
                }
                finally
                {
                    Complete(result, callback);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return result;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return (string)((GuideResult)result).Value;
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title);
            Console.WriteLine(text);
            return Complete(new GuideResult(state, null), callback);
        }

        /// <summary>No purchase can be made here: nothing changes.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        static IAsyncResult Complete(GuideResult result, AsyncCallback callback)
        {
            isVisible = true;
            result.IsCompleted = true;
            try
            {
                if (callback != null) callback(result);
            }
            finally
            {
                isVisible = false;
            }
            return result;
        }

        class GuideResult : IAsyncResult
        {
            public GuideResult(object state, object value)
            {
                AsyncState = state;
                Value = value;
            }

            public object Value { get; set; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return null; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get; set; }
        }
    }

    public class SignedInGamer
    {
        static readonly SignedInGamerCollection nobody = new SignedInGamerCollection();

        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        /// <summary>Nobody signs in to this stand-in.</summary>
        public static SignedInGamerCollection SignedInGamers
        {
            get { return nobody; }
        }

        public string Gamertag { get; private set; }
        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsSignedInToLive { get; private set; }
    }

    public class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        public SignedInGamerCollection() : base(new List<SignedInGamer>())
        {
        }

        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                {
                    if (gamer.PlayerIndex == index) return gamer;
                }
                return null;
            }
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }
    }

    public class GamerProfile
    {
    }

    /// <summary>Pumps the LIVE services on the console; here there is nothing to pump.</summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }
}
