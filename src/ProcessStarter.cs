/*
 * Builds a ProcessStartInfo for an executable from a list of argument strings that are already in
 * command-line form. The constructor quotes the escaped executable path. The AddArgument overloads
 * encode text through CommandUtils, AddJvmArgument forms one key="value" token, and
 * AppendPlainArgument adds text unchanged. Build joins the arguments, each preceded by one space,
 * and sets the runas verb when AsAdmin is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace JavaLauncher
{
    public class ProcessStarter
    {
        private static log4net.ILog LOGGER = log4net.LogManager.GetLogger(typeof(ProcessStarter));

        public bool AsAdmin { get; set; }
        public readonly string Executable;
        public readonly System.Collections.ObjectModel.ReadOnlyCollection<string> Arguments;

        public ProcessStarter(string exec)
        {
            if (String.IsNullOrEmpty(exec))
            {
                throw new ArgumentException("exec");
            }
            this.Executable = "\"" + CommandUtils.EscapeBackSlashes(exec) + "\"";
            // The field initializer of arguments runs before this body, so the list exists here
            // even though it is declared below. The view reflects arguments added later.
            this.Arguments = arguments.AsReadOnly();
            LOGGER.Debug("Created: " + this.Executable);
        }

        private readonly List<string> arguments = new List<String>();

        public void AddArgument(String value)
        {
            String encoded = CommandUtils.EncodeArgText(value);
            arguments.Add(encoded);
            LOGGER.Debug("Added argument: " + encoded);
        }

        /// <summary>
        /// Adds two tokens: the encoded key bare and the encoded value wrapped in double quotes.
        /// </summary>
        public void AddArgument(String key, String value)
        {
            String encodedKey = CommandUtils.EncodeArgText(key);
            String encodedValue = CommandUtils.EncodeArgText(value);
            arguments.Add(encodedKey);
            arguments.Add("\"" + encodedValue + "\"");
            LOGGER.Debug("Added argument (0): " + encodedKey);
            LOGGER.Debug("Added argument (1): " + encodedValue);
        }

        public void AddJvmArgument(String key, String value)
        {
            // Produces a single token of the form key="value", with both parts encoded; the whole
            // token then goes in unencoded.
            AppendPlainArgument(this.EncodeArgument(key) + "=\"" + this.EncodeArgument(value) + "\"");
        }

        public void AppendPlainArgument(String value)
        {
            arguments.Add(value);
            LOGGER.Debug("Added plain argument: " + value);
        }

        public System.Diagnostics.ProcessStartInfo Build()
        {
            ProcessStartInfo info = new ProcessStartInfo(Executable, GetString(false));
            if (AsAdmin)
            {
                // Windows applies the runas verb, which requests elevation, only when the process
                // is started through the shell.
                info.Verb = "runas";
            }
            return info;
        }

        public static string Encode(String s)
        {
            return CommandUtils.EncodeArgText(s);
        }

        public string EncodeArgument(String value)
        {
            return CommandUtils.EncodeArgText(value);
        }

        public string EncodePath(String path)
        {
            // After encoding, each space is replaced with a backslash followed by a space.
            return Encode(path).Replace(" ", "\\ ");
        }

        public string GetString(bool includeExecutable)
        {
            StringBuilder builder = new StringBuilder();
            // For example, executable a.exe with arguments x and y gives "a.exe" x y with the
            // executable included, and " x y" with a leading space without it.
            if (includeExecutable)
            {
                builder.Append(Executable);
            }
            foreach (String arg in arguments)
            {
                builder.Append(" ");
                builder.Append(arg);
            }
            return builder.ToString();
        }
    }
}
