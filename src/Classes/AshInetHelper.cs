/*
 * Static helpers that hand the program's feedback, legal-link and upgrade actions to the Ash_Inet
 * library. Feedback and the two legal documents each open a named web target in the browser
 * through AshInetManager. The upgrade path calls the native ainet_ProcessMenuItem with the main
 * window's interop handle and returns the library's result.
 */
using System;
using System.Windows.Interop;
using Common.Logging.Classes;

namespace BGR.classes
{
  public static class AshInetHelper
  {
    private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

    public static void ExecuteAshInetFeedbackFunction()
    //-------------------------------------------------
    {
      Ash_Inet.AshInetManager.OpenWebTargetInBrowser("feedback");
    } // ExecuteAshInetFeedBackFunction()

    //==========================================================================
    public static void OpenLegalLink(Common.AboutDialog.LinkType type)
    //--------------------------
    {
      if (type == Common.AboutDialog.LinkType.Eula)
        {
          Ash_Inet.AshInetManager.OpenWebTargetInBrowser("eula");
          return;
        }
      if (type == Common.AboutDialog.LinkType.PrivacyPolicy)
        {
          Ash_Inet.AshInetManager.OpenWebTargetInBrowser("privacypolicy");
          return;
        }
      // Any LinkType other than Eula or PrivacyPolicy ends here with an ArgumentException.
      throw new ArgumentException();
    } // OpenLegalLink()

    //==========================================================================
    /// <summary>
    /// Initiate processing for product updates using AshInetLib
    /// </summary>
    /// <returns>Success/Failure reported from AshInetLib</returns>
    public static Ash_Inet.Ash_Inet2.AinetResult ExecuteAshInetProcessUpgrades()
    //------------------------------------------------------------------------
    {
      // EnsureHandle creates the window handle if it does not exist yet, so the native call always
      // gets a real HWND. MainWindow.Instance must already be set.
      return (Ash_Inet.Ash_Inet2.ainet_ProcessMenuItem(MainWindow.Instance.AshInetInteropWindow.EnsureHandle(), 10));
    } // ExecuteAshInetProcessUpgrades()

  }
}
