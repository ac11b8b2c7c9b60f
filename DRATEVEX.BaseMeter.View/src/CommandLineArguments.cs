/*
 * Declares the command-line options read by the CommandLine library and builds the help text for a
 * parse result. GetUsage adds a heading with the assembly version and the option list. When
 * parsing failed, it also puts the rendered errors above the options.
 */
using CommandLine;
using CommandLine.Text;
using System.Reflection;

namespace DRATEVEX.BaseMeter.View
{
    public class CommandLineArguments
    {
        [Option('p', "production", HelpText = "Special production mode for DRATEVEX base meters.")]
        public bool ProductionMode { get; set; }

        [Option('b', "baudrate", Default = 921600, HelpText = "Baudrate to use on LMN bus.")]
        public int Baudrate { get; set; }

        public string GetUsage(ParserResult<CommandLineArguments> result)
        {
            var help = new HelpText {Heading = new HeadingInfo("DRATEVEX BaseMeter View", Assembly.GetExecutingAssembly().GetName().Version.ToString()), AddDashesToOption = true};
            help.AddOptions(result);
            if (result.Tag == ParserResultType.NotParsed)
            {
                // add errors manually
                var errs = HelpText.RenderParsingErrorsText(result, help.SentenceBuilder.FormatError, help.SentenceBuilder.FormatMutuallyExclusiveSetErrors, 2);
                // The error block is added only when rendering produced text, so a NotParsed
                // result with nothing to render gets plain help.
                if (!string.IsNullOrEmpty(errs))
                {
                    help.AddPreOptionsLine(System.Environment.NewLine + "ERROR(S):");
                    help.AddPreOptionsLine(errs);
                }
            }
            // A HelpText is returned where a string is declared, which relies on the library's
            // implicit conversion from HelpText to string.
            return help;
        }
    }
}
