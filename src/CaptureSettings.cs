using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Profiler
{
    /// <summary>
    /// One setting: a default value and the value in use, which starts as the default.
    /// Raises PropertyChanged when CurrentValue changes, so that a settings view can bind to it.
    /// </summary>
    public class Setting<T> : INotifyPropertyChanged
    {
        private T currentValue;

        /// <summary>
        /// The value the setting has until it is changed, and again after Reset.
        /// </summary>
        public T DefaultValue { get; private set; }

        public T CurrentValue
        {
            get { return currentValue; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(currentValue, value))
                {
                    return;
                }
                currentValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentValue)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Setting(T defaultValue)
        {
            DefaultValue = defaultValue;
            currentValue = defaultValue;
        }

        /// <summary>
        /// Puts the default value back.
        /// </summary>
        public void Reset()
        {
            CurrentValue = DefaultValue;
        }

        public override string ToString()
        {
            return Convert.ToString(CurrentValue);
        }
    }

    /// <summary>
    /// The settings of capturing: where the game is and how much live data is kept.
    /// </summary>
    public class CaptureSettings
    {
        /// <summary>
        /// The port the game's profiler server listens on unless told otherwise.
        /// </summary>
        public const int DefaultServerPort = 31313;

        private static readonly CaptureSettings instance = new CaptureSettings();

        public static CaptureSettings Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// How many live frames the live charts keep; zero or less keeps them all.
        /// </summary>
        public Setting<int> MaxLiveFrames { get; private set; }

        /// <summary>
        /// The game's address: an IP address or a host name. Defaults to this machine.
        /// </summary>
        public Setting<string> ServerAddress { get; private set; }

        /// <summary>
        /// The game's profiler port.
        /// </summary>
        public Setting<int> ServerPort { get; private set; }

        public CaptureSettings()
        {
            MaxLiveFrames = new Setting<int>(600);
            ServerAddress = new Setting<string>("127.0.0.1");
            ServerPort = new Setting<int>(DefaultServerPort);
        }
    }
}
