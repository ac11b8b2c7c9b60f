using CommandLine;
using CommandLine.Text;
using System.Reflection;

namespace DRATEVEX.BaseMeter.View
{
    public class CommandLineArguments
    {
        [Option('p', "production", HelpText = "Special production mode for DRATEVEX base meters.")]
        public bool ProductionMode { get; set; }

        [Option('b', "baudrate", DefaultValue = 921600, HelpText = "Baudrate to use on LMN bus.")]
        public int Baudrate { get; set; }

        [ParserState]
        public IParserState LastParserState { get; set; }

        [HelpOption]
        public string GetUsage()
        {
            var help = new HelpText {Heading = new HeadingInfo("DRATEVEX BaseMeter View", Assembly.GetExecutingAssembly().GetName().Version.ToString())};
            help.AddOptions(this);
            if (LastParserState != null && LastParserState.Errors.Count > 0)
            {
                // add errors manually
                var errs = help.RenderParsingErrorsText(this, 2);
                if (!string.IsNullOrEmpty(errs))
                {
                    help.AddPreOptionsLine(System.Environment.NewLine + "ERROR(S):");
                    help.AddPreOptionsLine(errs);
                }
            }
            return help;
        }
    }
}
