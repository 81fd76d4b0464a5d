/*
 * Tests command-line handling. AppOptions is parsed with Parser.Default, and the tests check the
 * parser's error list and help text and the escaping done by CommandUtils.EncodeArgText. A round
 * trip writes options onto a ProcessStarter through PassArgumentsToStarter and parses its
 * arguments back into equal options.
 */
using CommandLine;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace JavaLauncher.Tests
{
    public class OptionsTests
    {
        [Fact]
        public void ArgumentsWinOverMlPbargs()
        {
            AppOptions options = new AppOptions();
            // As AppStarter.Main reads them: ml.pbargs split on spaces, then the arguments.
            Assert.True(Parser.Default.ParseArguments("--jre file --debug --jreDir runtimes".Split(new char[] { ' ' }), options));
            Assert.True(Parser.Default.ParseArguments(new[] { "--jre", "argument", "--skipUpdate" }, options));

            // Jre takes the later value. Options missing from the second call keep what the first
            // call set.
            Assert.Equal("argument", options.Jre);
            Assert.Equal("runtimes", options.JreDir);
            Assert.True(options.Debug);
            Assert.True(options.SkipUpdate);
            // Neither call sets --mlauncher.
            Assert.Null(options.MLauncherFile);
        }

        [Fact]
        public void BadOptionsAreReportedAndHelpListsThem()
        {
            AppOptions options = new AppOptions();
            Assert.False(Parser.Default.ParseArguments(new[] { "--launcher", "x.jar", "--jre" }, options));
            // Each bad token gives its own error: x.jar counts as an unknown option, and --jre at
            // the end has no value.
            Assert.Equal(new[] { "Unknown option: --launcher", "Unknown option: x.jar", "Missing value: --jre" }, options.LastParserState.Errors);

            // Help text goes to Console.Error, so the test redirects it to a StringWriter and
            // restores it in finally, even if the assert throws.
            TextWriter error = Console.Error;
            StringWriter help = new StringWriter();
            Console.SetError(help);
            try
            {
                Assert.False(Parser.Default.ParseArguments(new[] { "--help" }, options));
            }
            finally
            {
                Console.SetError(error);
            }
            Assert.Contains("--mlauncher\tLocation for mlauncher.jar", help.ToString());
            // The help output also repeats the errors of the earlier failed parse on the same
            // options object.
            Assert.Contains("Unknown option: --launcher", help.ToString());
        }

        [Fact]
        public void ValuesAreEscapedForAWindowsCommandLine()
        {
            // Backslashes stay as they are, except those before a quote or before the closing
            // quote that ProcessStarter adds.
            Assert.Equal(@"C:\Program Files\x", CommandUtils.EncodeArgText(@"C:\Program Files\x"));
            // Quotes become \". In a\"b the backslash before the quote is doubled, and the quote
            // is then escaped, giving a\\\"b.
            Assert.Equal(@"say \""hi\"" a\\\""b", CommandUtils.EncodeArgText(@"say ""hi"" a\""b"));
            // The trailing backslash is doubled because the closing quote follows it.
            Assert.Equal(@"C:\dir\\", CommandUtils.EncodeArgText(@"C:\dir\"));
        }

        [Fact]
        public void ForwardedOptionsParseBackToTheSameOptions()
        {
            AppOptions options = new AppOptions();
            // Every option is set, so each property is compared with a non-default value.
            Parser.Default.ParseArguments(new[] { "--mlauncher", "ml.jar", "--jreDir", "runtimes", "--jre", "win86", "--debug", "--skipMLauncherUpdate", "--skipUpdate" }, options);
            ProcessStarter starter = new ProcessStarter("JavaLauncher.exe");
            options.PassArgumentsToStarter(starter);

            AppOptions restarted = new AppOptions();
            // The process takes the quotes off each value.
            Assert.True(Parser.Default.ParseArguments(starter.Arguments.Select(a => a.Trim('"')).ToArray(), restarted));
            // LastParserState holds the parser's result, not an option value, so it is left out of
            // the comparison.
            foreach (var property in typeof(AppOptions).GetProperties().Where(p => p.Name != "LastParserState"))
            {
                Assert.Equal(property.GetValue(options, null), property.GetValue(restarted, null));
            }
        }
    }
}
