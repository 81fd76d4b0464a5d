/*
 * Command-line options for the bootstrapper, filled in by the CommandLine parser from the option
 * names given in the attributes, such as --jre. GetUsage builds help text that includes any parse
 * errors. PassArgumentsToStarter forwards some of these options to a ProcessStarter.
 */
using CommandLine;
using CommandLine.Text;
using System;

namespace JavaLauncher
{
	public class AppOptions
	{
		[Option("mlauncher", HelpText="Location for mlauncher.jar")]
		public string MLauncherFile
		{
			get;
			set;
		}

		[Option("debug", HelpText="Enable debug mode")]
		public bool Debug
		{
			get;
			set;
		}

		[Option("jre", HelpText="Use specified JRE")]
		public string Jre
		{
			get;
			set;
		}

		[Option("jreDir", HelpText="Directory storing available JREs")]
		public string JreDir
		{
			get;
			set;
		}

		/// <summary>
		/// The parser records parse errors here, and the error handler used by GetUsage reads them
		/// back into the help text.
		/// </summary>
		[ParserState]
		public IParserState LastParserState
		{
			get;
			set;
		}

		[Option("oldExe", HelpText="(Internal) Old EXE checksum")]
		public string OldExe
		{
			get;
			set;
		}

		[Option("skipMLauncherUpdate", HelpText="Skip mlauncher.jar validation")]
		public bool SkipMLauncherUpdate
		{
			get;
			set;
		}

		[Option("skipUpdate", HelpText="Skip minor update, if available")]
		public bool SkipUpdate
		{
			get;
			set;
		}

		[Option("sourceExe", HelpText="(Internal) Source EXE")]
		public string SourceExe
		{
			get;
			set;
		}

		public AppOptions()
		{
		}

		[HelpOption]
		public string GetUsage()
		{
			return HelpText.AutoBuild(this, (HelpText current) => HelpText.DefaultParsingErrorsHandler(this, current), false);
		}

		/// <summary>
		/// Forwards only MLauncherFile, JreDir, Jre and the three flags, so OldExe and SourceExe
		/// are never passed on. Strings are added only when non-null, and flags only when true, as
		/// a bare name with no value.
		/// </summary>
		public void PassArgumentsToStarter(ProcessStarter starter)
		{
			if (starter == null)
			{
				throw new ArgumentNullException("starter");
			}
			if (this.MLauncherFile != null)
			{
				starter.AddArgument("--mlauncher", this.MLauncherFile);
			}
			if (this.JreDir != null)
			{
				starter.AddArgument("--jreDir", this.JreDir);
			}
			if (this.Jre != null)
			{
				starter.AddArgument("--jre", this.Jre);
			}
			if (this.Debug)
			{
				starter.AddArgument("--debug");
			}
			if (this.SkipMLauncherUpdate)
			{
				starter.AddArgument("--skipMLauncherUpdate");
			}
			if (this.SkipUpdate)
			{
				starter.AddArgument("--skipUpdate");
			}
		}
	}
}
