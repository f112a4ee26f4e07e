// Stand-in for the maker's RSG.Editor.Controls library: a framework application that also takes
// long options on its command line.
using System;
using System.Collections.Generic;
using System.Linq;
using RSG.Base.OS;

namespace RSG.Editor.Controls
{
    public abstract class RsApplication : RsBasicApplication
    {
        private readonly List<LongOption> commandlineArgs = new List<LongOption>();
        private CommandOptions commandOptions;

        /// <summary>
        /// Declares an option the application accepts, e.g. --networkAddress value. Options are
        /// registered in the constructor, before CommandOptions is read.
        /// </summary>
        protected void RegisterCommandlineArg(string name, LongOption.ArgType argType, string description)
        {
            commandlineArgs.Add(new LongOption(name, argType, description));
        }

        /// <summary>
        /// The registered options found on the process's command line, parsed on first use.
        /// </summary>
        public CommandOptions CommandOptions
        {
            get
            {
                if (commandOptions == null)
                {
                    commandOptions = new CommandOptions(commandlineArgs, Environment.GetCommandLineArgs().Skip(1));
                }
                return commandOptions;
            }
        }
    }
}
