/*
 * Creates the app window around the shell and turns the window's lifecycle into one foreground
 * flag for subscribers of OnApplicationStatusChanged. Resumed raises true and Stopped raises
 * false. The other window handlers are attached but do nothing.
 */
using System;
using AlveNia.Core.Model;

namespace AlveNia.Mobile
{
    public partial class App : Application
    {
        #region Delegates

        public event EventHandler<bool> OnApplicationStatusChanged;

        #endregion

        #region Constructor

        public App()
        {
            InitializeComponent();

            // Starting the event with an empty handler means it already has one handler before
            // anyone subscribes. Later += subscriptions are added alongside it.
            this.OnApplicationStatusChanged = (sender, b) => { };
        }

        #endregion

        #region Protected Methods

        protected override Window CreateWindow(IActivationState activationState)
        {
            // Each call builds a new AppShell, and the six window events are wired to this App
            // instance.
            var window = new Window(new AppShell());

            window.Created += OnWindowCreated;
            window.Activated += OnWindowActivated;
            window.Deactivated += OnWindowDeactivated;
            window.Stopped += OnWindowStopped;
            window.Resumed += OnWindowResumed;
            window.Destroying += OnWindowDestroying;

            return window;
        }

        #endregion

        #region Window Event Methods

        private void OnWindowCreated(object sender, EventArgs e)
        {
        }

        private void OnWindowDestroying(object sender, EventArgs e)
        {
        }

        private void OnWindowResumed(object sender, EventArgs e)
        {
            // True means the window has come back to the foreground.
            OnApplicationStatusChanged?.Invoke(this, true);
        }

        private void OnWindowStopped(object sender, EventArgs e)
        {
            // False means the window is no longer visible. Subscribers can use it to pause
            // background work.
            OnApplicationStatusChanged?.Invoke(this, false);
        }

        private void OnWindowDeactivated(object sender, EventArgs e)
        {
        }

        private void OnWindowActivated(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
