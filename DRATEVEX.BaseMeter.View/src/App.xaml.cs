/*
 * Starts the WPF application: it migrates saved user settings once, parses the command line into
 * the shared static Arguments object, and on a parse failure prints usage to standard error and
 * exits with code -1. Holding Control alone at launch switches on production mode. A separate
 * static class holds the device class and a flag that defaults to true, both readable from
 * anywhere.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using CommandLine;
using DRATEVEX.BaseMeter.View.Properties;
using MahApps.Metro;
using Application = System.Windows.Application;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace DRATEVEX.BaseMeter.View
{
  public partial class App : Application
  {
    public static CommandLineArguments Arguments = new CommandLineArguments();

    protected override void OnStartup(StartupEventArgs e)
    {
      UpgradeSettings();

      // The factory returns the existing static instance, so the parser fills App.Arguments itself
      // and any code reading it afterwards sees the parsed values.
      var result = new Parser().ParseArguments(() => Arguments, e.Args);
      if (result.Tag == ParserResultType.NotParsed)
      {
        Console.Error.WriteLine(Arguments.GetUsage(result));
        // base.OnStartup is skipped on this path, so the Startup event never fires and no main
        // window is opened before the process ends with -1.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        Shutdown(-1);
      }
      else
      {
        // This is an equality test, so it matches Control alone; Control+Shift gives a different
        // value and leaves production mode as parsed.
        if (System.Windows.Forms.Control.ModifierKeys == Keys.Control)
        {
          Arguments.ProductionMode = true;
        }

        base.OnStartup(e);
      }
    }

    private void UpgradeSettings()
    {
      try
      {
        // Upgrade pulls values from an earlier version's settings store; saving CallUpgrade as
        // false stops the migration from running on later launches. Any failure is ignored so
        // startup continues.
        if (Settings.Default.CallUpgrade)
        {
          Settings.Default.Upgrade();
          Settings.Default.CallUpgrade = false;
          Settings.Default.Save();
        }
      }
      catch (Exception)
      {
      }
    }
  }

  public static class BaseMeterDeviceType
  {
    public static DRATEVEX.Metering.LMN.BaseMeter.Utils.DeviceClass DeviceClass;
    public static bool IsBz = true;
  }
}
