using System;
using System.Collections.Generic;

using System.Diagnostics;
using System.Windows.Input;
using CommonTool;
using CommonTool.Tool;
using System.Windows;

namespace CommonTool.ViewModel
{
    /// <summary>
    /// Base class of flow control view model, only supporting run and stop for now
    /// It's intended to inherit this class and add your own function
    /// </summary>
    public class FlowControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Current privilege for derived classes
        /// </summary>
        protected Privilege privilege;

        /// <summary>
        /// Backing field for IsDummyControlSelected; its value carries no meaning beyond raising
        /// change notifications.
        /// </summary>
        private bool isDummySelected;

        /// <summary>
        /// Title of the window
        /// </summary>
        public virtual string Title { get; protected set; }

        /// <summary>
        /// Current privilege
        /// </summary>
        public virtual Privilege Privilege { get; set; }

        /// <summary>
        /// Dummy control selection, toggled to force binding update
        /// </summary>
        public bool IsDummyControlSelected
        {
            get => isDummySelected;
            set => SetProperty(ref isDummySelected, value);
        }

        /// <summary>
        /// Command to run
        /// </summary>
        public virtual RelayCommand RunCmd { get; protected set; }

        /// <summary>
        /// Command to run offline
        /// </summary>
        public virtual RelayCommand RunOfflineCmd { get; protected set; }

        /// <summary>
        /// Command to stop
        /// </summary>
        public virtual RelayCommand StopCmd { get; protected set; }

        /// <summary>
        /// Log console output to this logger
        /// </summary>
        protected readonly Logger logger = new Logger();


        /// <summary>
        /// Record allowed privilege and corresponding password
        /// </summary>
        private readonly Dictionary<Privilege, PasswordChecker> passwords = new Dictionary<Privilege, PasswordChecker>();


        /// <summary>
        /// Default constructor, logger output will automatically register to console when debugger attached
        /// </summary>
        public FlowControlViewModel()
        {
            // Console output is wired to the logger only under a debugger, otherwise derived
            // classes must call RegisterConsoleOutputToLogger themselves.
            if(Debugger.IsAttached)
            {
                RegisterConsoleOutputToLogger();
            }
        }

        /// <summary>
        /// Handler of key event, you should call this function when the otherwise PreviewKeyDown event handler got the event
        /// </summary>
        /// <param name="key"></param>
        public virtual void KeyDownEventHandler(Key key)
        {
            // Escape always drops back to User, ahead of any password check, so it works even
            // mid-password.
            if(key == Key.Escape)
            {
                Privilege = Privilege.User;
                return;
            }

            // Every checker sees each key; the first one that reports a match sets the privilege.
            // Dictionary order decides which wins if two match on the same key.
            foreach (var item in passwords)
            {
                if(item.Value.Check(key))
                {
                    Privilege = item.Key;
                    return;
                }
            }
        }

        /// <summary>
        /// Bind run, run offline and stop commands to their handlers
        /// </summary>
        protected virtual void BindCommand()
        {
            // Commands are null until BindCommand runs, and the constructor does not call it, so
            // derived classes must call it before the view binds.
            RunCmd = new RelayCommand(RunCommand, null);
            RunOfflineCmd = new RelayCommand(RunOfflineCommand, null);
            StopCmd = new RelayCommand(StopCommand, null);
        }

        /// <summary>
        /// Called by run command
        /// </summary>
        protected virtual void RunCommand()
        {
        }

        /// <summary>
        /// Called by run offline command
        /// </summary>
        protected virtual void RunOfflineCommand()
        {
        }

        /// <summary>
        /// Called by stop command
        /// </summary>
        protected virtual void StopCommand()
        {
        }


        /// <summary>
        /// Set certain privilege to certain level
        /// </summary>
        /// <param name="privilege"></param>
        /// <param name="password"></param>
        protected void SetPrivilegePassword(Privilege privilege, string password)
        {
            // Setting a password for a privilege that already has one replaces its checker.
            passwords[privilege] = new PasswordChecker(password);
        }

        /// <summary>
        /// Register console output to logger
        /// </summary>
        protected void RegisterConsoleOutputToLogger()
        {
            logger.Register(Console.Out);
        }

        /// <summary>
        /// Force binding update by toggling dummy control selection
        /// </summary>
        protected void UpdateBinding()
        {
            // Setting false then true always raises at least one change, even when the value was
            // already true.
            IsDummyControlSelected = false;
            IsDummyControlSelected = true;
        }
    }
}
