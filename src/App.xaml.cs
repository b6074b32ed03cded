/*
 * Starts the application's window process and hands startup and shutdown to the native BGRApp
 * singleton. The constructor hooks three events: BeforeStartup turns the command line into a type
 * code and text, passes them to BGRApp and aborts on a nonzero status; AfterStartup attaches
 * logging and, depending on the installation check, runs doOnStartup at once or shows a splash
 * first. doOnStartup registers language sets, picks the current language and starts a timer that
 * closes the splash. Exit stops that timer, closes the splash and detaches logging before DeInit.
 */
using System;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Windows.Threading;
using Common;

using Common.Controls;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

using Ash_Lang2;

using Ash_Inet;

using BGR.classes;
using BGR.Interop.classes;
using BGRemover;

using MouseEventArgs = System.Windows.Input.MouseEventArgs;

using Forms = System.Windows.Forms;

using Peru;

namespace BGR
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : AshApplication
  {
    private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

    /// <summary>
    /// Non-null only on the splash path until the timer's tick closes it; doOnStartup checks it to
    /// decide whether to start the timer.
    /// </summary>
    private SplashDialog m_splash;
    private Forms.Timer m_SplashTimer;

    /// <summary>
    /// Holds the first argument when it is neither -i nor -u, otherwise empty; reset on each
    /// BeforeStartup and read through GetOpenFileCommand.
    /// </summary>
    private string m_sOpenFile;

    public App() 
      : base()
    {
      BeforeStartup += new AshStartupEventHandler(App_BeforeStartup);
      AfterStartup += new AshStartupEventHandler(App_AfterStartup);
      Exit += new ExitEventHandler(App_Exit);
    }

    void App_Exit(object sender, ExitEventArgs e)
    {
      // Stopping the timer first keeps its tick from hiding and closing a splash that is closed
      // here.
      if (m_SplashTimer != null) m_SplashTimer.Stop();
      if (m_splash != null) m_splash.Close();

      // Detaches the proxy log manager that AfterStartup added, before the native side is torn
      // down.
      BGRApp.Instance.RemoveProxyLogManager(LogManager.GetGlobalLogmanagerInstancePtr());
      BGRApp.Instance.DeInit();
    }

    private void showSplash()
    {
      m_splash = new SplashDialog(false);

      m_splash.Width = 400;
      m_splash.Height = 225;

      // Captured by the fade-in handler; the loop below pumps messages until it turns false, so
      // showSplash returns only after doOnStartup has run.
      bool bInProgress = true;


      m_splash.OnFadeInComplete += new SplashDialog.OnFadeInCompletedEventHandler((SplashDialog sender) => 
      {
        bInProgress = false;

        // m_splash is already set here, so doOnStartup starts the close timer.
        doOnStartup();
      });

      m_splash.ShowSplash();

      while (bInProgress)
      {
        DoEvents();
      }
    }

    public string GetOpenFileCommand()
    {
      return m_sOpenFile;
    }

    bool App_BeforeStartup(object sender, StartupEventArgs e)
    {
      string sCommandLineCommand = "";
      int CommandLineType = 0;

      Peru.Debug.WriteLine("Commandline Params:");
      foreach (string sArg in e.Args)
      {
        Peru.Debug.WriteLine(sArg);
      }

      m_sOpenFile = "";

      // Only the first argument picks the mode, compared case-insensitively, so "-U" also gives
      // type 2; with no arguments the type stays 0 and the text empty.
      if (e.Args.Count() > 0)
      {
        if (e.Args[0].ToLower().Equals("-i"))
        {
          CommandLineType = 1;
          for(int i=1; i< e.Args.Count(); i++)
          {
            sCommandLineCommand += e.Args[i] + " ";
          }
          // Drops the trailing space, so "-i a b" gives type 1 with "a b"; a bare "-i" gets the
          // default text instead.
          if (sCommandLineCommand.Length > 0)
            sCommandLineCommand = sCommandLineCommand.Substring(0, sCommandLineCommand.Length - 1);
          else
            sCommandLineCommand = "Open with " + Codeman.ApplicationName;
        }
        else if (e.Args[0].ToLower().Equals("-u"))
        {
          CommandLineType = 2;
        }
        else // see if the command is a file
        {
          // For "C:\x.png" the type is 3 and the path becomes both the command text and the
          // open-file value.
          CommandLineType = 3;
          sCommandLineCommand = e.Args[0];

          m_sOpenFile = sCommandLineCommand;
        }
      }

      int nSuccess = BGRApp.Instance.BeforeStartup(CommandLineType, sCommandLineCommand);
      // Any nonzero status skips Init_GUI and returns false.
      if (nSuccess != 0)
      {
        log.Warning("BeforeStartup error: " + nSuccess.ToString());
        return false;
      }

      BGRApp.Instance.Init_GUI( Codeman.ApplicationName, 
                                Codeman.ProductNumber, 
                                Codeman.UpdateVersionShort, 
                                Codeman.WindowsRegistryKey,
                                AshLangManager.CurrentLanguage.FullID);

      return true;
    }

    bool App_AfterStartup(object sender, StartupEventArgs e)
    {
      BGRApp.Instance.AddProxyLogManager(LogManager.GetGlobalLogmanagerInstancePtr());

      // A nonzero result skips the splash and runs the startup steps directly.
      if (BGRApp.Instance.CheckProgramInstallation() != 0)
      {
        doOnStartup();
      }
      else
      {
        showSplash();
      }

      return true;
    }

    void doOnStartup()
    {
      initLangs();
      setCurrentLanguage();

      if (m_splash != null)
      {
        m_SplashTimer = new Forms.Timer();

        m_SplashTimer.Tick += new EventHandler((s, e) =>
        {
          m_SplashTimer.Stop();
          m_splash.HideSplash();
          m_splash.Close();
          m_splash = null;
        });
        // The splash stays 3000 ms after the startup steps finish.
        m_SplashTimer.Interval = 3000;
        m_SplashTimer.Start();
      }
    }

    void setCurrentLanguage()
    {
      // Load the current language from the registry and activate it

      string sLang = LangID2.Interop.LanguageID.SystemLanguageID.FullID;

      // An empty system language ID falls back to "en-us", which is then passed as the fallback
      // argument when loading the stored language setting.
      if (sLang.Length == 0)
        sLang = "en-us";
      
      sLang = Interop.classes.BGRApp.Instance.LoadString(Globals.REG_CURRENT_LANGUAGE, sLang);

      var li = new LangID2.Interop.LanguageID(sLang);

      log.Info("PoApp setting the current language to " + sLang);

      AshLangManager.CurrentLanguage = new LangID2.Interop.LanguageID(sLang);
      // The same ID goes to the manager and to the internet library.
      Ash_Inet2.ainet_SetProductLang(li.FullID);
    }

    public void initLogs()
    {
      // Init the base nativ logging

      log.Info("initializing BGR crashhandler");

      // Both paths come from the base class for the module name "imageprocessor" and are handed to
      // the native side under the name "BGR".
      string sLogPath = base.CreateLogFilenameForModule("imageprocessor");
      string sCrashLogPath = base.CreateCrashlogFilenameForLibrary("imageprocessor");

      BGRApp.Instance.Init_LogFiles("BGR",
                                    sLogPath,
                                    sCrashLogPath);

    }

    private void initLangs()
    {
      log.Info("initializing languages");
      // All five sets come from the same LanguagePath URI; doOnStartup calls this before
      // setCurrentLanguage.
      AshLangManager.AddEx(Peru.Pathes.NativePathToUri(LanguagePath).ToString(), "ashinet3");
      AshLangManager.AddEx(Peru.Pathes.NativePathToUri(LanguagePath).ToString(), "peru");
      AshLangManager.AddEx(Peru.Pathes.NativePathToUri(LanguagePath).ToString(), "portal");
      AshLangManager.AddEx(Peru.Pathes.NativePathToUri(LanguagePath).ToString(), "CommonCS");
      AshLangManager.AddEx(Peru.Pathes.NativePathToUri(LanguagePath).ToString(), "BGRemoverCS");
    }

  }
}
