/*
 * Stores named settings in a Hashtable backed by values under LocalMachine\Software\<application
 * name>\ in the Windows registry. The constructor taking an Action runs one step: Load and its
 * Learn and BookCleanUp variants read each default key and keep the registry value when present,
 * Install creates the branch and writes every string or int value, and Uninstall deletes the
 * branch. Status becomes Successful only when that step reports success; the private helpers
 * signal errors by clearing _settingsHasBeenRead or _settingsHasBeenWritten. Learn and BookCleanUp
 * are reported as Load, with LearnMode or BookCleanUp set instead.
 */
using System;
using System.Collections;

using Microsoft.Win32;

namespace X3
{
    class Settings : Hashtable
    {
        #region Definitions
        /// <summary>
        /// Together with the application name and a trailing backslash this forms the branch path.
        /// </summary>
        public const string REGISTRY_BRANCH = @"Software\";
        private string _branch;
        private bool _settingsHasBeenRead;
        private bool _settingsHasBeenWritten;
        private Status _status;
        private bool _learnMode = false;
        private bool _bookCleanUp;
        private Action _action;
        #endregion
        #region Public Variables and Properties
        public bool LearnMode
        {
            get { return _learnMode; }
        }

        public bool BookCleanUp
        {
            get { return _bookCleanUp; }
        }

        public Status Status
        {
            get { return _status; }
        }
        public Action Action
        {
            get { return _action; }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Always loads over the given defaults; learn and book clean-up modes stay off.
        /// </summary>
        public Settings(string applicationName,  Hashtable details)
        {
            _branch = (REGISTRY_BRANCH + applicationName + "\\");
            _status = Status.Failure;
            _action = X3.Action.Load;
            _learnMode = false;
            if (LoadSettings(details))
            {
                _status = Status.Successful;
            }
        }
        /// <summary>
        /// Status starts as Failure and changes only when the chosen step succeeds.
        /// </summary>
        public Settings(string applicationName, Hashtable details, Action action)
        {
            _branch = (REGISTRY_BRANCH + applicationName + "\\");
            _status = Status.Failure;
            // make sure LearnMode is false
            _learnMode = false; // the LearnMode is explicitly set true ONLY as response to the Action.Learn parameter.
            switch (action)
            {
                case Action.Install:
                    _action = Action.Install;
                    if (Install(details))
                    {
                        _status = Status.Successful;
                    }
                    break;

                case Action.Uninstall:
                    _action = Action.Uninstall;
                    if (Uninstall())
                    {
                        _status = Status.Successful;
                    }
                    break;

                case Action.Load:
                    _action = Action.Load;
                    if (LoadSettings(details))
                    {
                        _status = Status.Successful;
                    }
                    break;
                case Action.Learn:
                    // Using Load action but override it with LearnMode
                    _action = X3.Action.Load;
                    _learnMode = true;
                    if (LoadSettings(details))
                    {
                        _status = Status.Successful;
                    }
                    break;

                case Action.BookCleanUp:
                    // Reported as Load so Main still runs Game, where the flag skips the command
                    // loop.
                    _action = Action.Load;
                    _bookCleanUp = true;
                    if (LoadSettings(details))
                        _status = Status.Successful;
                    break;
            }
        }
        /// <summary>
        /// Loads only what the registry branch holds, with no defaults.
        /// </summary>
        public Settings(string applicationName)
        {
            _branch = (REGISTRY_BRANCH + applicationName + "\\");
            _status = Status.Failure;
            _learnMode = false;
            _action = X3.Action.Load;
            if (LoadSettings())
            {
                _status = Status.Successful;
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// A missing value gives defaultValue. If the branch is missing, pKey is null and the call
        /// throws; any exception returns defaultValue and marks the whole load as failed.
        /// </summary>
        private string read(string key, string defaultValue)
        {
            using (RegistryKey pKey = Registry.LocalMachine.OpenSubKey(_branch))
            {
                try
                {
                    return (string)(pKey.GetValue(key, defaultValue));
                }
                catch
                {
                    _settingsHasBeenRead = false;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Any failure to produce an int, whether a missing branch, a missing value or another
        /// value type, returns defaultValue and marks the load as failed.
        /// </summary>
        private int read(string key, int defaultValue)
        {
            using (RegistryKey pKey = Registry.LocalMachine.OpenSubKey(_branch))
            {
                try
                {
                    return (int)(pKey.GetValue(key));
                }
                catch
                {
                    _settingsHasBeenRead = false;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// The value is returned whether or not the write succeeded, so the caller adds it to the
        /// table either way. A missing branch or refused access only clears the written flag.
        /// </summary>
        private string write(string key, string value)
        {
            using (RegistryKey pKey = Registry.LocalMachine.OpenSubKey(_branch, true))
            {
                try
                {
                    pKey.SetValue(key, value);
                }
                catch
                {
                    _settingsHasBeenWritten = false;
                }
            }
            return value;
        }

        private int write(string key, int value)
        {
            using (RegistryKey pKey = Registry.LocalMachine.OpenSubKey(_branch, true))
            {
                try
                {
                    pKey.SetValue(key, value);
                }
                catch
                {
                    _settingsHasBeenWritten = false;
                }
            }
            return value;
        }
    
        /// <summary>
        /// Copies every value under the branch into the table; a missing branch fails the load. A
        /// failed Add marks the load as failed but does not stop the loop.
        /// </summary>
        private bool LoadSettings()
        {
            using (RegistryKey oSubKey = Registry.LocalMachine.OpenSubKey(_branch))
            {
                if (oSubKey == null)
                    return false;
                _settingsHasBeenRead = true;
                string[] names = oSubKey.GetValueNames();
                for (int index = 0; index < names.Length; index++)
                {
                    try
                    {
                        this.Add(names[index], oSubKey.GetValue(names[index]));
                    }
                    catch
                    {
                        _settingsHasBeenRead = false;
                    }
                }
            }
            return _settingsHasBeenRead;
        }

        /// <summary>
        /// Only String and Int32 defaults are read; values of other types are skipped. An empty
        /// table returns false without touching the registry. For example, a FEN default is
        /// replaced by the registry's FEN value when one exists.
        /// </summary>
        private bool LoadSettings(Hashtable details)
        {
            if (details.Count == 0)
                return false;
            _settingsHasBeenRead = true;
            foreach (Object o in details.Keys)
            {
                if (details[o.ToString()].GetType().ToString() == "System.String")
                {
                    this.Add(o.ToString(), read(o.ToString(), (string)(details[o.ToString()])));
                }
                if (details[o.ToString()].GetType().ToString() == "System.Int32")
                {
                    this.Add(o.ToString(), read(o.ToString(), (int)(details[o.ToString()])));
                }
            }
            return _settingsHasBeenRead;
        }


        /// <summary>
        /// The branch is created first so that write can open it for writing. Null values are
        /// skipped. If any write failed, the branch is deleted again and false is returned.
        /// </summary>
        private bool Install(Hashtable details)
        {
            if (details.Count == 0)
                return false;
            _settingsHasBeenWritten = true;
            Registry.LocalMachine.CreateSubKey(_branch).Close();
            foreach (Object o in details.Keys)
            {
                if(details[o.ToString()] != null)
                {
                    if (details[o.ToString()].GetType().ToString() == "System.String")
                    {
                        this.Add(o.ToString(), write(o.ToString(), (string)(details[o.ToString()])));
                    }
                    if (details[o.ToString()].GetType().ToString() == "System.Int32")
                    {
                        this.Add(o.ToString(), write(o.ToString(), (int)(details[o.ToString()])));
                    }
                }
                    
            }
            if (!_settingsHasBeenWritten)
            {
                Uninstall();
            }
            return _settingsHasBeenWritten;
        }

        /// <summary>
        /// DeleteSubKeyTree throws when the branch is missing, so removing an absent branch reports
        /// failure.
        /// </summary>
        private bool Uninstall()
        {
            bool _settingsHasBeenDeleted;
            RegistryKey oPreferences = Registry.LocalMachine;
            try
            {
                oPreferences.DeleteSubKeyTree(_branch);
                _settingsHasBeenDeleted = true;
            }
            catch
            {
                _settingsHasBeenDeleted = false;
            }
            return _settingsHasBeenDeleted;
        }
        #endregion
    }

}
