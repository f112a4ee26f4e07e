namespace Profiler
{
    /// <summary>
    /// One setting: the value in use, which starts as the default.
    /// </summary>
    public class Setting<T>
    {
        public T CurrentValue { get; set; }

        public Setting(T defaultValue)
        {
            CurrentValue = defaultValue;
        }
    }

    /// <summary>
    /// The settings of capturing: where the game is and how much live data is kept.
    /// </summary>
    public class CaptureSettings
    {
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
        /// The port the game's profiler server listens on.
        /// </summary>
        public Setting<int> ServerPort { get; private set; }

        public CaptureSettings()
        {
            MaxLiveFrames = new Setting<int>(600);
            ServerAddress = new Setting<string>("127.0.0.1");
            ServerPort = new Setting<int>(31313);
        }
    }
}
