// Stand-in for the CommandLineParser 1.9 package, which is not served (only 2.x, with another API).
// It holds only the members that AppOptions and AppStarter call: "--name value" fills a string
// option, "--name" alone sets a bool one, and "--help" writes the [HelpOption] text to standard
// error.
using CommandLine.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CommandLine
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionAttribute : Attribute
    {
        public OptionAttribute(string longName)
        {
            LongName = longName;
        }

        public string LongName { get; private set; }

        public string HelpText { get; set; }
    }

    /// <summary>
    /// Marks the IParserState property that receives the parsing errors.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ParserStateAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks the method that returns the usage text written for "--help".
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class HelpOptionAttribute : Attribute
    {
    }

    public interface IParserState
    {
        IList<string> Errors { get; }
    }

    internal class ParserState : IParserState
    {
        private readonly List<string> errors = new List<string>();

        public IList<string> Errors
        {
            get { return errors; }
        }
    }

    public class Parser
    {
        public static readonly Parser Default = new Parser();

        /// <summary>
        /// Fills the options object from the arguments. Errors are added to its [ParserState]
        /// property; returns false when there were any, or when "--help" was asked for.
        /// </summary>
        public bool ParseArguments(string[] args, object options)
        {
            List<string> errors = new List<string>();
            bool help = false;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg.Length == 0)
                {
                    continue;
                }
                if (arg == "--help")
                {
                    help = true;
                    continue;
                }
                PropertyInfo property = arg.StartsWith("--") ? FindOption(options, arg.Substring(2)) : null;
                if (property == null)
                {
                    errors.Add("Unknown option: " + arg);
                }
                else if (property.PropertyType == typeof(bool))
                {
                    property.SetValue(options, true, null);
                }
                else if (i + 1 < args.Length && !args[i + 1].StartsWith("--"))
                {
                    property.SetValue(options, args[++i], null);
                }
                else
                {
                    errors.Add("Missing value: " + arg);
                }
            }
            PropertyInfo stateProperty = FindProperty<ParserStateAttribute>(options);
            if (stateProperty != null)
            {
                if (stateProperty.GetValue(options, null) == null)
                {
                    stateProperty.SetValue(options, new ParserState(), null);
                }
                IParserState state = (IParserState)stateProperty.GetValue(options, null);
                foreach (string error in errors)
                {
                    state.Errors.Add(error);
                }
            }
            if (help)
            {
                MethodInfo usage = options.GetType().GetMethods().FirstOrDefault(m => m.IsDefined(typeof(HelpOptionAttribute), true));
                if (usage != null)
                {
                    Console.Error.WriteLine(usage.Invoke(options, null));
                }
            }
            return !help && errors.Count == 0;
        }

        internal static PropertyInfo FindProperty<T>(object options) where T : Attribute
        {
            return options.GetType().GetProperties().FirstOrDefault(p => p.IsDefined(typeof(T), true));
        }

        private static PropertyInfo FindOption(object options, string name)
        {
            return options.GetType().GetProperties().FirstOrDefault(p =>
            {
                OptionAttribute option = p.GetCustomAttribute<OptionAttribute>(true);
                return option != null && option.LongName == name;
            });
        }
    }
}

namespace CommandLine.Text
{
    public class HelpText
    {
        private readonly List<string> lines = new List<string>();

        /// <summary>
        /// One line for each option with its HelpText, then whatever onError adds.
        /// </summary>
        public static HelpText AutoBuild(object options, Action<HelpText> onError, bool verbsIndex)
        {
            HelpText help = new HelpText();
            foreach (PropertyInfo property in options.GetType().GetProperties())
            {
                OptionAttribute option = property.GetCustomAttribute<OptionAttribute>(true);
                if (option != null)
                {
                    help.lines.Add("  --" + option.LongName + "\t" + option.HelpText);
                }
            }
            if (onError != null)
            {
                onError(help);
            }
            return help;
        }

        /// <summary>
        /// Adds the errors kept in the options' [ParserState] property.
        /// </summary>
        public static void DefaultParsingErrorsHandler(object options, HelpText current)
        {
            PropertyInfo stateProperty = Parser.FindProperty<ParserStateAttribute>(options);
            IParserState state = stateProperty == null ? null : (IParserState)stateProperty.GetValue(options, null);
            if (state != null && state.Errors.Count > 0)
            {
                current.lines.Add("Errors:");
                current.lines.AddRange(state.Errors.Select(e => "  " + e));
            }
        }

        public override string ToString()
        {
            return string.Join(Environment.NewLine, lines);
        }

        public static implicit operator string(HelpText help)
        {
            return help.ToString();
        }
    }
}
